// Stand-in for SQL Server: registers an Entity Framework 6 provider under the invariant name
// System.Data.SqlClient that takes EF's own SQL Server manifest and T-SQL and runs the statements on a
// SQLite file (the provider connection string is a Microsoft.Data.Sqlite one). The caller sets it once
// per process, before the first context: DbConfiguration.SetConfiguration(new SqlServerStandInConfiguration()).
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.SqlServer;
using System.Data.SqlClient;
using System.Linq;

namespace SqlServerStandIn
{
    public class SqlServerStandInConfiguration : DbConfiguration
    {
        public SqlServerStandInConfiguration()
        {
            SetProviderFactory("System.Data.SqlClient", StandInProviderFactory.Instance);
            SetProviderServices("System.Data.SqlClient", StandInProviderServices.Instance);
        }
    }

    public class StandInProviderFactory : DbProviderFactory
    {
        public static readonly StandInProviderFactory Instance = new StandInProviderFactory();

        public override DbConnection CreateConnection() => new StandInConnection();
    }

    public class StandInProviderServices : DbProviderServices
    {
        public static readonly StandInProviderServices Instance = new StandInProviderServices();

        protected override string GetDbProviderManifestToken(DbConnection connection) => "2012";

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) =>
            SqlProviderServices.Instance.GetProviderManifest(manifestToken);

        // A query's columns come back typed by its command tree: SQLite keeps no declared type through unions and subqueries.
        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var row = ((commandTree as DbQueryCommandTree)?.Query.ResultType.EdmType as CollectionType)?.TypeUsage.EdmType as RowType;
            var columnTypes = row?.Properties.Select(p => ((PrimitiveType)p.TypeUsage.EdmType).ClrEquivalentType).ToArray();
            return new StandInCommandDefinition(SqlProviderServices.Instance.CreateCommandDefinition(providerManifest, commandTree), columnTypes);
        }

        // SQLite creates the file when it is opened: a file without tables is a database that does not exist yet.
        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection) =>
            Convert.ToInt64(Execute(connection, "SELECT count(*) FROM sqlite_master WHERE type = 'table'")) > 0;

        // One table per SSDL entity set, named as the set, with a foreign key per referential constraint.
        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            var container = storeItemCollection.GetItems<EntityContainer>().Single();
            var associations = container.BaseEntitySets.OfType<AssociationSet>().ToList();
            var tables = container.BaseEntitySets.OfType<EntitySet>().Select(set =>
            {
                var columns = set.ElementType.Properties.Select(p => $"[{p.Name}] " +
                    (p.StoreGeneratedPattern == StoreGeneratedPattern.Identity
                        ? "INTEGER PRIMARY KEY AUTOINCREMENT"
                        : p.TypeName.Replace("(max)", "") + (p.Nullable ? "" : " NOT NULL")));
                var foreignKeys = associations.SelectMany(a => a.ElementType.ReferentialConstraints
                    .Where(c => a.AssociationSetEnds[c.ToRole.Name].EntitySet == set)
                    .Select(c => $"FOREIGN KEY ([{c.ToProperties.Single().Name}]) REFERENCES " +
                        $"[{a.AssociationSetEnds[c.FromRole.Name].EntitySet.Name}] ([{c.FromProperties.Single().Name}])"));
                return $"CREATE TABLE [{set.Name}] ({string.Join(", ", columns.Concat(foreignKeys))});";
            });
            Execute(connection, string.Join("\n", tables));
        }

        static object Execute(DbConnection connection, string sql)
        {
            var opened = connection.State != System.Data.ConnectionState.Open;
            if (opened) connection.Open();
            try
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    return command.ExecuteScalar();
                }
            }
            finally
            {
                if (opened) connection.Close();
            }
        }
    }

    class StandInCommandDefinition : DbCommandDefinition
    {
        readonly DbCommandDefinition _sqlServer;
        readonly Type[] _columnTypes;

        public StandInCommandDefinition(DbCommandDefinition sqlServer, Type[] columnTypes)
        {
            _sqlServer = sqlServer;
            _columnTypes = columnTypes;
        }

        public override DbCommand CreateCommand() => new StandInCommand((SqlCommand)_sqlServer.CreateCommand(), _columnTypes);
    }
}
