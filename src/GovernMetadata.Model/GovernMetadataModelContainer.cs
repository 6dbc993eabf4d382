/*
 * Base Entity Framework context for the GovernMetadata tables, built database-first from an EF
 * metadata connection string. The parameterless constructor resolves that string from app
 * settings. The other constructors take a name or connection string, or an existing connection.
 * Each constructor turns lazy loading off and assigns the internal DbSets.
 */
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using Meldevia365.BLL.IoC;
using Meldevia365.BLL.Managers;

namespace GovernMetadata.Model
{
    public abstract class GovernMetadataModelContainer : DbContext
    {
        private static string GetContainer()
        {
            var databaseIdentifier = "GovernMetadataModelContainer";

            var config = Ioc.Resolve<IAppSettingsManager>();


            // Uses the GovernMetadataModelContainer connection string when one is configured, and
            // otherwise falls back to MeldeviaContainer.
            var connectionString = config.GetConnectionString(databaseIdentifier) ?? config.GetConnectionString("MeldeviaContainer");

            // A plain ADO.NET connection string is wrapped into an EF entity string that points at
            // model resources, with the original quoted as the provider connection string.
            if (!connectionString.Contains("metadata="))
            {
                connectionString = $"metadata=res://*/Dal.EF.MeldeviaModel.csdl|res://*/Dal.EF.MeldeviaModel.ssdl|res://*/Dal.EF.MeldeviaModel.msl;provider=System.Data.SqlClient;provider connection string='{connectionString}'";
            }

            // &quot; entities become real quotes, and the resource names are rewritten to the
            // GovernMetadataModel ones, so a wrapped or borrowed string points at this model.
            return connectionString.Replace("&quot;", "\"").Replace("DAL.MeldeviaModel", "GovernMetadataModel").Replace("Dal.EF.MeldeviaModel", "GovernMetadataModel");
        }
        public GovernMetadataModelContainer()
            : this(GetContainer())
        {
        }

        public GovernMetadataModelContainer(string container)
            : base(container)
        {
            // Without lazy loading, navigation properties stay empty unless loaded with Include or
            // explicit loading.
            Configuration.LazyLoadingEnabled = false;
            GM_Item = Set<GM_Item>();
            GM_ItemType = Set<GM_ItemType>();
            GM_EventRegistration = Set<GM_EventRegistration>();
            GM_Metadata = Set<GM_Metadata>();
            GM_MetadataDefinition = Set<GM_MetadataDefinition>();
            GM_EventHistory = Set<GM_EventHistory>();
            GM_AdminChangeLog = Set<GM_AdminChangeLog>();
            GM_ItemHistory = Set<GM_ItemHistory>();
            GM_ItemTypeMetadataDefinitionBinding = Set<GM_ItemTypeMetadataDefinitionBinding>();
            GM_Resource = Set<GM_Resource>();
        }

        /// <summary>
        /// With contextOwnsConnection set to false, disposing the context does not dispose the
        /// connection; the caller still owns it.
        /// </summary>
        public GovernMetadataModelContainer(DbConnection connection)
            : base(connection, contextOwnsConnection: false)
        {
            Configuration.LazyLoadingEnabled = false;
            GM_Item = Set<GM_Item>();
            GM_ItemType = Set<GM_ItemType>();
            GM_EventRegistration = Set<GM_EventRegistration>();
            GM_Metadata = Set<GM_Metadata>();
            GM_MetadataDefinition = Set<GM_MetadataDefinition>();
            GM_EventHistory = Set<GM_EventHistory>();
            GM_AdminChangeLog = Set<GM_AdminChangeLog>();
            GM_ItemHistory = Set<GM_ItemHistory>();
            GM_ItemTypeMetadataDefinitionBinding = Set<GM_ItemTypeMetadataDefinitionBinding>();
            GM_Resource = Set<GM_Resource>();
        }


        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // The model comes from the metadata resources named in the connection string, so
            // building it in code is refused with this exception.
            throw new UnintentionalCodeFirstException();
        }

        internal virtual DbSet<GM_Item> GM_Item { get; set; }
        internal virtual DbSet<GM_ItemType> GM_ItemType { get; set; }
        internal virtual DbSet<GM_EventRegistration> GM_EventRegistration { get; set; }
        internal virtual DbSet<GM_Metadata> GM_Metadata { get; set; }
        internal virtual DbSet<GM_MetadataDefinition> GM_MetadataDefinition { get; set; }
        internal virtual DbSet<GM_EventHistory> GM_EventHistory { get; set; }
        internal virtual DbSet<GM_AdminChangeLog> GM_AdminChangeLog { get; set; }
        internal virtual DbSet<GM_ItemHistory> GM_ItemHistory { get; set; }
        internal virtual DbSet<GM_ItemTypeMetadataDefinitionBinding> GM_ItemTypeMetadataDefinitionBinding { get; set; }
        internal virtual DbSet<GM_Resource> GM_Resource { get; set; }
        /// <summary>
        /// Unlike the other sets, this one is public and is not assigned in the constructors.
        /// </summary>
        public virtual DbSet<GM_WhitelistedRequest> GM_WhitelistedRequest { get; set; }
    }
}
