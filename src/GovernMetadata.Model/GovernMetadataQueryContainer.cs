/*
 * Read-oriented context that turns off automatic change detection and proxy creation. Edits to
 * loaded entities are not picked up automatically, and entities come back as plain class
 * instances.
 */
using System.Data.Common;

namespace GovernMetadata.Model
{
    public class GovernMetadataQueryContainer : GovernMetadataContainer
    {
        public GovernMetadataQueryContainer(DbConnection connection) :
            base(connection)
        {
            Configuration.AutoDetectChangesEnabled = false;
            Configuration.ProxyCreationEnabled = false;
        }

        public GovernMetadataQueryContainer(string connectionString) :
            base(connectionString)
        {
            Configuration.AutoDetectChangesEnabled = false;
            Configuration.ProxyCreationEnabled = false;
        }
    }
}
