// A short example of a caller of GovernMetadata.Model: adds an item with the given field values to a
// SQLite database, through the SQL Server stand-in, and prints its metadata as the database holds it.
// Usage: GovernMetadata.Example <database file> [name=value ...]
using System;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using GovernMetadata.Model;
using GovernMetadata.Model.Definitions;
using GovernMetadata.Model.Exceptions;
using GovernMetadata.Model.Metadata.Schemas;
using GovernMetadata.Model.Values;
using SqlServerStandIn;

namespace GovernMetadata.Example
{
    /// <summary>
    /// Points Entity Framework at the configuration first, then inside one container makes sure the
    /// database exists, takes the first item type or builds a four-field one, fills a new item from
    /// the command-line values and saves it with any new item type, and reads the item's rows back
    /// through raw SQL, turning each into a value through its definition's schema. Exit codes are 2
    /// for no arguments, 1 for rejected metadata and 0 otherwise.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: GovernMetadata.Example <database file> [name=value ...]");
                return 2;
            }

            // Has to run before the container below is constructed, because Entity Framework
            // accepts a configuration only once per application domain.
            DbConfiguration.SetConfiguration(new SqlServerStandInConfiguration());
            var connectionString = "metadata=res://*/GovernMetadataModel.csdl|res://*/GovernMetadataModel.ssdl|res://*/GovernMetadataModel.msl;" +
                $"provider=System.Data.SqlClient;provider connection string='Data Source={args[0]}'";
            // Each argument splits at its first '=' only: "Status=a=b" gives name Status and value
            // "a=b", "Title" alone gives Title with null, and a name given twice makes
            // ToDictionary throw.
            var values = args.Skip(1).Select(a => a.Split(new[] { '=' }, 2)).ToDictionary(a => a[0], a => a.Length > 1 ? a[1] : null);

            using (var container = new GovernMetadataContainer(connectionString))
            {
                container.Database.CreateIfNotExists();
                // Include loads the bindings and their definitions together with the item type,
                // and the dictionary below reads them. With no ordering, any one of the stored
                // item types may come back.
                var itemType = container.GM_ItemType.Include(t => t.MetadataDefinitionBindings.Select(b => b.MetadataDefinition)).FirstOrDefault();
                if (itemType == null)
                {
                    itemType = GM_ItemType.Create("Contract");
                    itemType.AddNewMetadataDefinition("Title", new TextSchema { Label = "Title", Required = true });
                    itemType.AddNewMetadataDefinition("Amount", new NumberSchema { Label = "Amount", MinValue = 0 });
                    itemType.AddNewMetadataDefinition("Status", new SelectSchema { Label = "Status", Options = { "Draft", "Signed" } });
                    itemType.AddNewMetadataDefinition("Signed", new DateTimeSchema { Label = "Signed" });
                    container.GM_ItemType.Add(itemType);
                }

                // Keyed by name, so the rows read back at the end can find their definitions; two
                // definitions with the same name would make ToDictionary throw.
                var definitions = itemType.MetadataDefinitionBindings.Select(b => b.MetadataDefinition).ToDictionary(d => d.MetadataName);
                var item = GM_Item.Create(itemType, 1);
                try
                {
                    // A definition with no matching argument gets null, and argument names that
                    // match no definition are dropped. The first rejected value ends the run
                    // before SaveChanges, so neither the item nor a newly built item type is
                    // stored.
                    foreach (var definition in definitions.Values)
                        item.AddMetadata(definition, values.TryGetValue(definition.MetadataName, out var value) ? value : null);
                }
                catch (InvalidMetadataException e)
                {
                    Console.Error.WriteLine(e.Message);
                    return 1;
                }

                container.GM_Item.Add(item);
                container.SaveChanges();

                var rows = container.ExecuteSqlQueryCommand("SELECT * FROM [dbo].[GM_Metadata] WHERE [ItemId] = @itemId ORDER BY [Id]",
                    CommandType.Text, new SqlParameter("@itemId", item.Id))[0];
                Console.WriteLine($"Item {item.Id} ({itemType.Name}):");
                foreach (var row in rows)
                {
                    // A row whose MetadataName is not among the item type's definitions throws
                    // KeyNotFoundException here.
                    var definition = definitions[(string)row["MetadataName"]];
                    var value = SchemaParser.Parse(definition.Schema).GetValueObject(MetadataValue.FromDataRecord(row));
                    Console.WriteLine($"  {definition.MetadataName} ({row["MetadataType"]}): {value}");
                }
            }

            return 0;
        }
    }
}
