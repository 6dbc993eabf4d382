/*
 * Unit tests of the model objects without a database. An item type stores each field definition's
 * schema as JSON, and SchemaParser turns it back into the schema class by its type key. An item
 * gets one GM_Metadata row per stored value, checked against the definition's schema first.
 * Resources are kept as JSON and read back either as the class their name selects or as a
 * CustomResource.
 */
using System;
using System.Linq;
using GovernMetadata.Model.Definitions;
using GovernMetadata.Model.Exceptions;
using GovernMetadata.Model.Metadata.Schemas;
using GovernMetadata.Model.Resources;
using GovernMetadata.Model.Values;
using Meldevia365.BLL.Objects;
using Xunit;

namespace GovernMetadata.Model.Tests
{
    public class ItemTests
    {
        [Fact]
        public void DefinitionIsKeptAsJsonAndParsedBack()
        {
            var itemType = GM_ItemType.Create("Contract");
            // AddNewMetadataDefinition creates the definition, binds it to the type and returns
            // it. The "select" type key in its JSON is what makes SchemaParser build a
            // SelectSchema.
            var definition = itemType.AddNewMetadataDefinition("Colour", new SelectSchema { Label = "Colour", Required = true, Options = { "Red", "Blue" } });

            Assert.Same(definition, itemType.MetadataDefinitionBindings.Single().MetadataDefinition);
            Assert.Equal("Colour", definition.MetadataName);
            Assert.Contains("\"type\":\"select\"", definition.Schema);
            var schema = Assert.IsType<SelectSchema>(SchemaParser.Parse(definition.Schema));
            Assert.Equal(new[] { "Red", "Blue" }, schema.Options);
            Assert.True(schema.Required);
        }

        [Fact]
        public void SchemaParserKnowsEveryFieldType()
        {
            // GM_MetadataDefinition.Create also works on its own, without an item type.
            var taxonomy = GM_MetadataDefinition.Create("Tags", new TaxonomySchema { TermSet = "Topics", AllowOnlyOneTerm = true });
            var parsed = Assert.IsType<TaxonomySchema>(SchemaParser.Parse(taxonomy.Schema));
            Assert.Equal("Topics", parsed.TermSet);
            Assert.True(parsed.AllowOnlyOneTerm);

            // An unknown type key and JSON null fail with two different exception types.
            // GetSchemaTypes returns the twelve keys in alphabetical order, and the order is part
            // of the check.
            Assert.Throws<InvalidMetadataTypeException>(() => SchemaParser.Parse("{\"type\":\"colour\"}"));
            Assert.Throws<InvalidMetadataSchemaException>(() => SchemaParser.Parse("null"));
            Assert.Equal(new[] { "checkbox", "datetime", "decimal", "email", "image", "number", "principal", "radio", "select", "taxonomy", "text", "textarea" },
                SchemaParser.GetSchemaTypes());
        }

        [Fact]
        public void ItemGetsOneMetadataRowPerStoredValue()
        {
            var itemType = GM_ItemType.Create("Contract");
            var amount = itemType.AddNewMetadataDefinition("Amount", new NumberSchema { MaxValue = 1000 });
            var owners = itemType.AddNewMetadataDefinition("Owners", new PrincipalSchema { AllowMultiple = true });
            var tags = itemType.AddNewMetadataDefinition("Tags", new TaxonomySchema());
            var item = GM_Item.Create(itemType, 5);

            // The rows are 1 for the amount, 2 for the owners and 2 for the tags, 5 in all.
            item.AddMetadata(amount, 300);
            item.AddMetadata(owners, new[] { new PrincipalDto { PrincipalID = 1 }, new PrincipalDto { PrincipalID = 2 } });
            item.AddMetadata(tags, new[] { new TaxonomySchema.Term { Id = "t1", Label = "One" }, new TaxonomySchema.Term { Id = "t2", Label = "Two" } });

            var row = item.Metadata.First();
            // Each row carries the definition's name, its type key, the value and the definition
            // itself.
            Assert.Equal(("Amount", "number", 300, amount), (row.MetadataName, row.MetadataType, row.ValueNumber, row.MetadataDefinition));
            Assert.Equal(300, MetadataValue.FromGM_Metadata(row).ValueNumber);
            Assert.Equal(new int?[] { 1, 2 }, item.Metadata.Where(m => m.MetadataType == "principal").Select(m => m.ValueNumber));
            Assert.Equal(new[] { "t1", "t2" }, item.Metadata.Where(m => m.MetadataName == "Tags").Select(m => m.ValueTaxonomyId));

            // 1001 is above MaxValue 1000. The exception carries the offending value under
            // Data["Metadata"], and no row is added, so the count stays 5.
            var e = Assert.Throws<InvalidMetadataException>(() => item.AddMetadata(amount, 1001));
            Assert.Equal(1001, e.Data["Metadata"]);
            Assert.Equal(5, item.Metadata.Count);
        }

        [Fact]
        public void ResourceIsKeptAsJsonAndReadAsItsClass()
        {
            // This overload takes the item type's id instead of the type object.
            var item = GM_Item.Create(1, 1);
            var team = new MSTeamResource { Id = Guid.NewGuid(), Name = "Team", Url = "https://teams/x" };
            var resource = item.AddResource("$MSTeam", team);

            Assert.Same(resource, item.Resources.Single());
            Assert.Equal("$MSTeam", resource.Name);
            // The name "$MSTeam" selects MSTeamResource, from stored JSON or from any object. An
            // object without an Id reads back as not valid.
            var read = Assert.IsType<MSTeamResource>(ResourceData.GetResourceData("$MSTeam", resource.Data));
            Assert.Equal((team.Id, "Team", "https://teams/x"), (read.Id, read.Name, read.Url));
            Assert.True(read.IsValid());
            Assert.False(ResourceData.GetResourceData("$MSTeam", new { Name = "No id" }).IsValid());

            // A name with no class of its own, such as "Site", gives a CustomResource that is
            // indexed by property name.
            var custom = Assert.IsType<CustomResource>(ResourceData.GetResourceData("Site", "{\"Title\":\"Intranet\"}"));
            Assert.Equal("Intranet", custom["Title"].ToString());
            Assert.True(custom.IsValid());
            var fromObject = Assert.IsType<CustomResource>(ResourceData.GetResourceData("Site", new { Title = "Intranet" }));
            Assert.Equal("Intranet", fromObject["Title"].ToString());

            // The lower-case keys name and url fill Name and Url, so those keys are matched
            // without case.
            var named = ResourceData.GetResourceData("Site", new { name = "Intranet", url = "https://intranet" });
            Assert.Equal(("Intranet", "https://intranet"), (named.Name, named.Url));
            // A stored CustomResource keeps its Name when read back.
            var stored = item.AddResource("Site", new CustomResource { Name = "Intranet" });
            Assert.Equal("Intranet", ResourceData.GetResourceData("Site", stored.Data).Name);
        }
    }
}
