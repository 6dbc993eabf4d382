/*
 * Runs the Entity Framework model end to end against a temporary SQLite file per test. xUnit
 * creates a new instance of the class for each test, so each test gets its own GUID-named file and
 * database. The EF connection string names the System.Data.SqlClient provider, which the static
 * constructor maps to the SQLite-backed configuration. NewContainer opens a
 * GovernMetadataContainer on that file and creates the tables on first use. Most tests write
 * through one container and read through a fresh one, so the values read come from the file and
 * not from the first context's tracked objects.
 */
using System;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GovernMetadata.Model.Definitions;
using GovernMetadata.Model.Values;
using Microsoft.Data.Sqlite;
using SqlServerStandIn;
using Xunit;

namespace GovernMetadata.Model.Tests
{
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// EF accepts a DbConfiguration only once per process, and only before any context has been
        /// used. A static constructor runs once, before the first test here creates a container.
        /// </summary>
        static DatabaseTests()
        {
            DbConfiguration.SetConfiguration(new SqlServerStandInConfiguration());
        }

        /// <summary>
        /// The GUID name keeps tests from sharing tables or rows. This is what lets the tests use
        /// Single() on whole sets.
        /// </summary>
        readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

        /// <summary>
        /// This is a plain Microsoft.Data.Sqlite connection string. The settings test also uses it
        /// on its own, as the value of the MeldeviaContainer setting.
        /// </summary>
        string DatabaseConnectionString => "Data Source=" + _file;

        string ConnectionString =>
            "metadata=res://*/GovernMetadataModel.csdl|res://*/GovernMetadataModel.ssdl|res://*/GovernMetadataModel.msl;" +
            $"provider=System.Data.SqlClient;provider connection string='{DatabaseConnectionString}'";

        /// <summary>
        /// CreateIfNotExists goes through the provider's DbDatabaseExists, which counts tables in
        /// the file. The first call in a test creates every table; later calls on the same file
        /// find tables and do nothing.
        /// </summary>
        GovernMetadataContainer NewContainer()
        {
            var container = new GovernMetadataContainer(ConnectionString);
            container.Database.CreateIfNotExists();
            return container;
        }

        public void Dispose()
        {
            // Clearing the pools first closes pooled SQLite connections, so none of them still
            // holds the file when it is deleted.
            SqliteConnection.ClearAllPools();
            File.Delete(_file);
        }

        /// <summary>
        /// Saves one item with four kinds of field value and a resource, then reads everything back
        /// through a second container. The Includes load the type, its bindings with their
        /// definitions, the metadata rows and the resources in that one query.
        /// </summary>
        [Fact]
        public void ItemWithMetadataAndResourceIsSavedAndReadBack()
        {
            // Assert.Equal on DateTimeOffset compares instants, not offsets, so this check holds
            // even if the stored value comes back in another offset.
            var signedAt = new DateTimeOffset(2026, 3, 4, 5, 6, 7, TimeSpan.FromHours(2));
            GM_Item saved;
            using (var container = NewContainer())
            {
                var itemType = GM_ItemType.Create("Contract");
                var title = itemType.AddNewMetadataDefinition("Title", new TextSchema { Required = true });
                var amount = itemType.AddNewMetadataDefinition("Amount", new DecimalSchema());
                var signed = itemType.AddNewMetadataDefinition("Signed", new DateTimeSchema());
                var done = itemType.AddNewMetadataDefinition("Done", new CheckboxSchema());
                // The second argument to GM_Item.Create is what comes back as CreatedBy when the
                // item is read.
                var item = GM_Item.Create(itemType, 3);
                item.AddMetadata(title, "Lease");
                item.AddMetadata(amount, 12.25m);
                item.AddMetadata(signed, signedAt);
                item.AddMetadata(done, true);
                item.AddResource("$MSTeam", new Resources.MSTeamResource { Id = Guid.NewGuid(), Name = "Team" });
                container.GM_Item.Add(item);
                // One SaveChanges inserts the type, definitions, bindings, item, metadata and
                // resource. EF orders the inserts so each foreign key gets its generated Id.
                container.SaveChanges();
                // Keeping the saved object gives the generated Id and Created value after the
                // first context is disposed.
                saved = item;
            }

            using (var container = NewContainer())
            {
                var item = container.GM_Item.Include(i => i.ItemType.MetadataDefinitionBindings.Select(b => b.MetadataDefinition))
                    .Include(i => i.Metadata).Include(i => i.Resources).Single(i => i.Id == saved.Id);
                Assert.Equal("Contract", item.ItemType.Name);
                // There are four bindings, one for each AddNewMetadataDefinition call above.
                Assert.Equal(4, item.ItemType.MetadataDefinitionBindings.Count);
                // GM_Item.Create sets Created, so the read value is compared with what the saved
                // object held, not with a fixed time.
                Assert.Equal((saved.Created, 3), (item.Created, item.CreatedBy));
                Assert.Equal("Lease", item.Metadata.Single(m => m.MetadataName == "Title").ValueText);
                Assert.Equal(12.25m, item.Metadata.Single(m => m.MetadataName == "Amount").ValueDecimal);
                Assert.Equal(signedAt, item.Metadata.Single(m => m.MetadataName == "Signed").ValueDate);
                Assert.True(item.Metadata.Single(m => m.MetadataName == "Done").ValueChecked);
                Assert.Equal("$MSTeam", item.Resources.Single().Name);
            }
        }

        /// <summary>
        /// Covers the sets the first test leaves out: event registrations, item history, event
        /// history, admin change log and whitelisted requests.
        /// </summary>
        [Fact]
        public void OtherSetsAreSavedAndRead()
        {
            var created = new DateTimeOffset(2026, 5, 6, 7, 8, 9, TimeSpan.FromHours(-3));
            using (var container = NewContainer())
            {
                var itemType = GM_ItemType.Create("Case");
                // The registration and the history row are only attached to the new type and item.
                // Adding the item adds the whole graph.
                itemType.EventRegistrations.Add(new GM_EventRegistration { EventName = "created", Enabled = true, Configuration = "{}" });
                var item = GM_Item.Create(itemType, 1);
                item.ItemHistory.Add(new GM_ItemHistory { Created = created, CreatedBy = 2, Comment = "opened" });
                container.GM_Item.Add(item);
                // This first save is needed because the event history row takes the item's and the
                // registration's Ids, which EF fills in only after they are inserted.
                container.SaveChanges();
                container.GM_EventHistory.Add(new GM_EventHistory { Created = created, ItemId = item.Id, EventRegistrationId = itemType.EventRegistrations.Single().Id, EventData = "{}" });
                container.GM_AdminChangeLog.Add(new GM_AdminChangeLog { Created = created, CreatedBy = 4, Comment = "changed" });
                // The stored Url has a placeholder named {id}. The read-back expects IsMatch to
                // accept a URL whose placeholder has another name.
                container.GM_WhitelistedRequest.Add(new GM_WhitelistedRequest { Method = "GET", Url = "/api/items/{id}" });
                container.SaveChanges();
            }

            using (var container = NewContainer())
            {
                // Single() is safe because this test's file holds only the one registration it
                // wrote.
                var registration = container.GM_EventRegistration.Include(r => r.ItemType).Single();
                Assert.Equal(("created", true, "Case"), (registration.EventName, registration.Enabled, registration.ItemType.Name));
                var history = container.GM_ItemHistory.Include(h => h.Item).Single();
                Assert.Equal((created, "opened", history.Item.Id), (history.Created, history.Comment, history.ItemId));
                Assert.Equal(registration.Id, container.GM_EventHistory.Single(h => h.ItemId == history.ItemId).EventRegistrationId);
                Assert.Equal("changed", container.GM_AdminChangeLog.Single(l => l.CreatedBy == 4).Comment);
                Assert.True(container.GM_WhitelistedRequest.First().IsMatch("GET", "/api/items/{itemId}"));
            }
        }

        /// <summary>
        /// A container built without arguments first finds the full EF string in the
        /// GovernMetadataModelContainer setting. With that setting removed, it falls back to the
        /// plain SQLite string in the MeldeviaContainer setting and still sees the row, so both
        /// routes reach the same file. The platform settings read these as
        /// ConnectionStrings__&lt;name&gt; environment variables.
        /// </summary>
        [Fact]
        public void ContainerWithoutArgumentsTakesTheConnectionStringFromTheSettings()
        {
            try
            {
                Environment.SetEnvironmentVariable("ConnectionStrings__GovernMetadataModelContainer", ConnectionString);
                using (var container = new GovernMetadataContainer())
                {
                    container.Database.CreateIfNotExists();
                    container.GM_ItemType.Add(GM_ItemType.Create("From settings"));
                    container.SaveChanges();
                }

                Environment.SetEnvironmentVariable("ConnectionStrings__GovernMetadataModelContainer", null);
                Environment.SetEnvironmentVariable("ConnectionStrings__MeldeviaContainer", DatabaseConnectionString);
                using (var container = new GovernMetadataContainer())
                    Assert.Equal("From settings", container.GM_ItemType.Single().Name);
            }
            finally
            {
                // Environment variables are process-wide, so both are cleared whether or not an
                // assertion failed.
                Environment.SetEnvironmentVariable("ConnectionStrings__GovernMetadataModelContainer", null);
                Environment.SetEnvironmentVariable("ConnectionStrings__MeldeviaContainer", null);
            }
        }

        /// <summary>
        /// Validation failures come out as an exception of exactly type Exception, because
        /// Assert.Throws matches the type exactly. Its message joins each validation message with
        /// ", ". A database error is not wrapped: the provider's own SqliteException comes out.
        /// Both cases are checked for SaveChanges and SaveChangesAsync.
        /// </summary>
        [Fact]
        public async Task SaveErrorsComeOutAsOneMessageOrAsTheDatabasesOwn()
        {
            using (var container = NewContainer())
            {
                // A whitelisted request with neither Url nor Method set fails both required
                // checks. The expected message lists Url before Method.
                container.GM_WhitelistedRequest.Add(new GM_WhitelistedRequest());
                var e = Assert.Throws<Exception>(() => container.SaveChanges());
                Assert.Equal("The Url field is required., The Method field is required.", e.Message);
                // The failed entity is still Added, so the async save tries the same insert again
                // and must fail the same way.
                e = await Assert.ThrowsAsync<Exception>(() => container.SaveChangesAsync());
                Assert.Equal("The Url field is required., The Method field is required.", e.Message);
            }

            using (var container = NewContainer())
            {
                // Item type 999 has no row, so the insert breaks the foreign key that the table
                // creation declared.
                container.GM_Item.Add(GM_Item.Create(999, 1));
                Assert.Contains("FOREIGN KEY", Assert.Throws<SqliteException>(() => container.SaveChanges()).Message);
                Assert.Contains("FOREIGN KEY", (await Assert.ThrowsAsync<SqliteException>(() => container.SaveChangesAsync())).Message);
            }
        }

        /// <summary>
        /// ExecuteSqlQueryCommand gives one list of records per result set. The two statements here
        /// give two lists. The rows of the first list are turned back into values with
        /// MetadataValue.FromDataRecord.
        /// </summary>
        [Fact]
        public void RawQueryReturnsEveryResultSetAsRecords()
        {
            using (var container = NewContainer())
            {
                var itemType = GM_ItemType.Create("Contract");
                var item = GM_Item.Create(itemType, 1);
                item.AddMetadata(itemType.AddNewMetadataDefinition("Amount", new NumberSchema()), 7);
                item.AddMetadata(itemType.AddNewMetadataDefinition("Price", new DecimalSchema()), 2.5m);
                container.GM_Item.Add(item);
                container.SaveChanges();

                // ORDER BY [Id] makes the insertion order decide which value lands at index 0 and
                // which at index 1.
                var results = container.ExecuteSqlQueryCommand(
                    "SELECT * FROM [dbo].[GM_Metadata] WHERE [ItemId] = @itemId ORDER BY [Id]; SELECT [Name] FROM [dbo].[GM_ItemType]",
                    CommandType.Text, new SqlParameter("@itemId", item.Id));

                Assert.Equal(2, results.Count);
                var values = results[0].Select(MetadataValue.FromDataRecord).ToList();
                // A number value is stored both in ValueNumber and as text, so the first record
                // reads back as 7 and "7".
                Assert.Equal((7, "7"), (values[0].ValueNumber, values[0].ValueText));
                Assert.Equal(2.5m, values[1].ValueDecimal);
                // The records are indexed by column name.
                Assert.Equal("Contract", results[1].Single()["Name"]);
            }
        }

        /// <summary>
        /// GovernMetadataQueryContainer, opened on an EntityConnection built from the same string,
        /// reads the rows the main container wrote.
        /// </summary>
        [Fact]
        public void QueryContainerReadsTheSameData()
        {
            using (var container = NewContainer())
            {
                container.GM_ItemType.Add(GM_ItemType.Create("Contract"));
                container.SaveChanges();
            }

            using (var container = new GovernMetadataQueryContainer(new EntityConnection(ConnectionString)))
                Assert.Equal("Contract", container.GM_ItemType.Single().Name);
        }
    }
}
