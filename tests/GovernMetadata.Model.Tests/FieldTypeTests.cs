/*
 * Unit tests for the field-type schema classes; no database is involved. Each schema checks its
 * own definition with IsValidSchema, which throws InvalidMetadataSchemaException carrying the
 * reason. GetDefaultValue gives a typed default. IsValidMetadata checks a value: most rule breaks
 * give false, but some cases throw InvalidMetadataException. ToMetadataValues turns a value into
 * MetadataValue rows, and GetValueObject reads a row or a raw value back. The helpers at the end
 * build Principal objects for the principal rules.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GovernMetadata.Model.Definitions;
using GovernMetadata.Model.Exceptions;
using GovernMetadata.Model.Model;
using GovernMetadata.Model.Values;
using Meldevia365.BLL.Objects;
using Xunit;

namespace GovernMetadata.Model.Tests
{
    public class FieldTypeTests
    {
        /// <summary>
        /// Contains rather than Equal lets the exception message carry more text around the reason.
        /// </summary>
        static void AssertBadSchema(ISchema schema, string reason)
        {
            var e = Assert.Throws<InvalidMetadataSchemaException>(() => schema.IsValidSchema());
            Assert.Contains(reason, e.Message);
        }

        [Fact]
        public void DefinitionChecksItselfAndGivesItsDefault()
        {
            // NumberSchema keeps its default as a string and parses it: "5" gives the int 5.
            // Changing it to "11" breaks MaxValue 10, and the same schema then fails its check.
            var schema = new NumberSchema { MinValue = 1, MaxValue = 10, Defaultvalue = "5" };
            Assert.True(schema.IsValidSchema());
            Assert.Equal(5, schema.GetDefaultValue());

            schema.Defaultvalue = "11";
            AssertBadSchema(schema, "Default value can't be greater than maximum value");
        }

        [Fact]
        public void EachFieldTypeRejectsItsBadDefinitions()
        {
            // "[" is an unbalanced class, so the pattern itself is rejected. "b" does not match
            // "^a+$", so that default is rejected.
            AssertBadSchema(new TextSchema { Regex = "[" }, "Regex is not a valid regex expression");
            AssertBadSchema(new TextSchema { Regex = "^a+$", Defaultvalue = "b" }, "Default value doesn't match regex");
            AssertBadSchema(new TextAreaSchema { NumberOfLines = 0 }, "Number of lines must not be 0 or negative");
            AssertBadSchema(new EmailSchema { Defaultvalue = "nobody" }, "Default value is not an email");
            // Equal bounds count as bad too: Min 3 and Max 3 are rejected, not only Min above Max.
            AssertBadSchema(new NumberSchema { MinValue = 3, MaxValue = 3 }, "Min value can not be larger or equal max value");
            AssertBadSchema(new NumberSchema { MinValue = 3, Defaultvalue = "2" }, "Default value can't be smaller than minimum value");
            AssertBadSchema(new NumberSchema { Defaultvalue = "two" }, "Default value is not a number");
            // DecimalSchema takes a decimal default, unlike NumberSchema's string, and checks it
            // against both bounds.
            AssertBadSchema(new DecimalSchema { MinValue = 2m, MaxValue = 1m }, "Min value can not be larger or equal max value");
            AssertBadSchema(new DecimalSchema { MinValue = 1m, Defaultvalue = 0.5m }, "Default value can't be smaller than minimum value");
            AssertBadSchema(new DecimalSchema { MaxValue = 1m, Defaultvalue = 1.5m }, "Default value can't be greater than maximum value");
            AssertBadSchema(new CheckboxSchema { Defaultvalue = "yes" }, "Default value isn't a boolean");
            // A DateTimeSchema default must be one of a fixed set of keywords. "selected" also
            // needs DefaultvalueDate, as the passing case below shows.
            AssertBadSchema(new DateTimeSchema { Defaultvalue = "tomorrow" }, "Default value is not one of the possible values");
            AssertBadSchema(new DateTimeSchema { Defaultvalue = "selected" }, "You must select a date");
            AssertBadSchema(new SelectSchema { Options = { "a" }, Defaultvalue = "b" }, "Default value is not one of the possible values");
            AssertBadSchema(new RadioSchema { Options = { "a" }, Defaultvalue = "b" }, "Default value is not one of the possible values");
            // Domain and Mode only accept fixed options. The other tests use internals and
            // externals for Domain, and users and groups for Mode.
            AssertBadSchema(new PrincipalSchema { Domain = "nobody" }, "Domain must be one of the valid options");
            AssertBadSchema(new PrincipalSchema { Mode = "nobody" }, "Mode must be one of the valid options");
            // Two principals as a default are rejected when AllowMultiple is not set.
            AssertBadSchema(new PrincipalSchema { Label = "Owner", Defaultvalue = new List<Principal> { User(1), User(2) } },
                "Defaultvalue can't contain multiple");

            // Schemas with nothing set pass their own check.
            Assert.True(new ImageSchema().IsValidSchema());
            Assert.True(new TaxonomySchema().IsValidSchema());
            Assert.True(new DateTimeSchema { Defaultvalue = "selected", DefaultvalueDate = DateTimeOffset.UtcNow }.IsValidSchema());
        }

        [Fact]
        public void EachFieldTypeGivesItsDefaultValue()
        {
            var date = new DateTimeOffset(2026, 1, 2, 3, 4, 5, TimeSpan.FromHours(1));
            Assert.Equal("t", new TextSchema { Defaultvalue = "t" }.GetDefaultValue());
            // Whitespace-only text gives null, not the string.
            Assert.Null(new TextSchema { Defaultvalue = " " }.GetDefaultValue());
            Assert.Equal("t", new TextAreaSchema { Defaultvalue = "t" }.GetDefaultValue());
            Assert.Equal("a@b.dk", new EmailSchema { Defaultvalue = "a@b.dk" }.GetDefaultValue());
            Assert.Equal("https://x", new ImageSchema { Defaultvalue = "https://x" }.GetDefaultValue());
            // An unparsable number default gives null here instead of throwing; IsValidSchema is
            // what reports it.
            Assert.Null(new NumberSchema { Defaultvalue = "x" }.GetDefaultValue());
            Assert.Equal(1.5m, new DecimalSchema { Defaultvalue = 1.5m }.GetDefaultValue());
            Assert.Null(new DecimalSchema().GetDefaultValue());
            // The checkbox default "true" comes back as the bool true. With no default set, the
            // result is null, not false.
            Assert.Equal(true, new CheckboxSchema { Defaultvalue = "true" }.GetDefaultValue());
            Assert.Null(new CheckboxSchema().GetDefaultValue());
            Assert.Null(new DateTimeSchema().GetDefaultValue());
            // "selected" returns DefaultvalueDate itself.
            Assert.Equal(date, new DateTimeSchema { Defaultvalue = "selected", DefaultvalueDate = date }.GetDefaultValue());
            // "today" gives the current time. The arguments are evaluated left to right, so the
            // upper bound UtcNow is read after the call. The window is therefore the minute before
            // that moment.
            Assert.InRange((DateTimeOffset)new DateTimeSchema { Defaultvalue = "today" }.GetDefaultValue(),
                DateTimeOffset.UtcNow.AddMinutes(-1), DateTimeOffset.UtcNow);
            Assert.Equal("b", new SelectSchema { Defaultvalue = "b" }.GetDefaultValue());
            Assert.Equal("b", new RadioSchema { Defaultvalue = "b" }.GetDefaultValue());
            // An empty principal list gives null. A list with one principal comes back as the
            // list.
            Assert.Null(new PrincipalSchema { Defaultvalue = new List<Principal>() }.GetDefaultValue());
            Assert.Single((List<Principal>)new PrincipalSchema { Defaultvalue = new List<Principal> { User(1) } }.GetDefaultValue());
            Assert.Null(new TaxonomySchema().GetDefaultValue());
        }

        [Fact]
        public void ValueIsCheckedStoredAndReadBack()
        {
            // IsValidMetadata takes the string form. "101" is above MaxValue 100, so the result is
            // false, not an exception.
            var schema = new NumberSchema { MinValue = 0, MaxValue = 100 };
            Assert.True(schema.IsValidMetadata("42"));
            Assert.False(schema.IsValidMetadata("101"));

            // "42" gives one row with ValueNumber 42 and ValueText "42". GetValueObject returns
            // the int 42 from either the row or the raw string.
            var value = schema.ToMetadataValues("42").Single();
            Assert.Equal(42, value.ValueNumber);
            Assert.Equal("42", value.ValueText);
            Assert.Equal(42, schema.GetValueObject(value));
            Assert.Equal(42, schema.GetValueObject("42"));
        }

        [Fact]
        public void EachFieldTypeChecksItsValues()
        {
            Assert.False(new TextSchema { Required = true }.IsValidMetadata(null));
            // A 513-character text throws instead of returning false.
            Assert.Throws<InvalidMetadataException>(() => new TextSchema().IsValidMetadata(new string('x', 513)));
            Assert.True(new TextSchema { Regex = "[0-9]+" }.IsValidMetadata("123"));
            // "[0-9]+" rejects "12a", so the pattern must match the whole value even without
            // anchors.
            Assert.False(new TextSchema { Regex = "[0-9]+" }.IsValidMetadata("12a"));
            // Null passes a pattern when the field is optional. An empty string fails when the
            // field is Required.
            Assert.True(new TextSchema { Regex = "[0-9]+" }.IsValidMetadata(null));
            Assert.False(new TextSchema { Regex = "[0-9]+", Required = true }.IsValidMetadata(""));
            Assert.True(new EmailSchema().IsValidMetadata("a.b@c.dk"));
            Assert.False(new EmailSchema().IsValidMetadata("a.b@c"));
            // The image check wants an http(s) address and accepts the scheme in upper case.
            Assert.False(new ImageSchema().IsValidMetadata("ftp://x/y.png"));
            Assert.True(new ImageSchema().IsValidMetadata("HTTPS://x/y.png"));
            // Number fields take whole numbers only. When Required, a single space counts as
            // empty.
            Assert.False(new NumberSchema().IsValidMetadata("1.5"));
            Assert.False(new NumberSchema { Required = true }.IsValidMetadata(" "));
            Assert.False(new DecimalSchema { MaxValue = 2m }.IsValidMetadata(2.5m));
            Assert.False(new DecimalSchema().IsValidMetadata("two"));
            Assert.False(new CheckboxSchema { Required = true }.IsValidMetadata(null));
            Assert.False(new DateTimeSchema { Required = true }.IsValidMetadata(null));
            // "red" matches the option "Red", so select options are compared without case.
            Assert.True(new SelectSchema { Options = { "Red" } }.IsValidMetadata("red"));
            Assert.False(new SelectSchema { Options = { "Red" } }.IsValidMetadata("blue"));
            Assert.False(new RadioSchema { Options = { "Red" } }.IsValidMetadata("blue"));
            // Taxonomy values are Term arrays. A string that is not JSON gives false instead of
            // throwing.
            Assert.True(new TaxonomySchema().IsValidMetadata(new[] { new TaxonomySchema.Term { Id = "1", Label = "One" } }));
            Assert.False(new TaxonomySchema().IsValidMetadata("not json"));
            Assert.False(new TaxonomySchema { Required = true }.IsValidMetadata(null));
        }

        [Fact]
        public void EachFieldTypeStoresAndReadsItsValue()
        {
            // Text area values go to ValueTextFull, not ValueText.
            var text = new TextAreaSchema().ToMetadataValues("long text").Single();
            Assert.Equal("long text", text.ValueTextFull);
            Assert.Equal("long text", new TextAreaSchema().GetValueObject(text));
            Assert.Equal("a@b.dk", new EmailSchema().ToMetadataValues("a@b.dk").Single().ValueText);
            // The checkbox text "True" is accepted. "maybe" throws, and a number field given "x"
            // throws too: ToMetadataValues throws where IsValidMetadata would return false.
            Assert.True(new CheckboxSchema().ToMetadataValues("True").Single().ValueChecked);
            Assert.Equal(false, new CheckboxSchema().GetValueObject(new MetadataValue { ValueChecked = false }));
            Assert.Throws<InvalidMetadataException>(() => new CheckboxSchema().ToMetadataValues("maybe"));
            Assert.Throws<InvalidMetadataException>(() => new NumberSchema().ToMetadataValues("x"));
            // A null number still gives one row, whose ValueNumber is null.
            Assert.Null(new NumberSchema().ToMetadataValues(null).Single().ValueNumber);

            var date = new DateTimeOffset(2026, 1, 2, 3, 4, 5, TimeSpan.FromHours(2));
            // The round-trip "o" text of a date gives back the same instant, both stored and read.
            var dateValue = new DateTimeSchema().ToMetadataValues(date.ToString("o")).Single();
            Assert.Equal(date, dateValue.ValueDate);
            Assert.Equal(date, new DateTimeSchema().GetValueObject(dateValue));
            Assert.Equal(date, new DateTimeSchema().GetValueObject(date.ToString("o")));

            Assert.Equal(2.5m, new DecimalSchema().ToMetadataValues(2.5m).Single().ValueDecimal);
            // da-DK uses ',' for decimals and '.' for grouping. The test expects "1.5" to read as
            // 1.5 and "1.234,5" as 1234.5, which neither culture alone would give. CurrentCulture
            // belongs to the thread, so finally restores it for the tests that run after.
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("da-DK");
                Assert.Equal(1.5m, new DecimalSchema().GetValueObject("1.5"));
                Assert.Equal(1234.5m, new DecimalSchema().GetValueObject("1.234,5"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void PrincipalValuesFollowTheFieldsRules()
        {
            // Two principals throw unless AllowMultiple is set. When Required, an empty JSON array
            // gives false.
            var users = new[] { User(1), User(2) };
            Assert.Throws<InvalidMetadataException>(() => new PrincipalSchema().IsValidMetadata(users));
            Assert.True(new PrincipalSchema { AllowMultiple = true }.IsValidMetadata(users));
            Assert.False(new PrincipalSchema { Required = true }.IsValidMetadata("[]"));

            // A group whose name is "Everybody" is refused, with a message that says 'Everyone'.
            // AllowEveryone lifts that rule.
            AssertRejected(new PrincipalSchema(), Principal("Everybody", PrincipalType.Group), "can't contain 'Everyone'");
            Assert.True(new PrincipalSchema { AllowEveryone = true }.IsValidMetadata(Principal("Everybody", PrincipalType.Group)));
            AssertRejected(new PrincipalSchema(), Principal("Externals", PrincipalType.Group), "can't contain 'Externals' or 'Internals'");
            // Principal type 2 is refused by default. With the matching Allow flag set, type 3
            // (InternalUserOrGroup) passes.
            AssertRejected(new PrincipalSchema(), Principal("g", PrincipalType.WizdomGroup), "can't contain Wizdom Groups");
            Assert.True(new PrincipalSchema { AllowWizdomGroups = true }.IsValidMetadata(Principal("g", PrincipalType.InternalUserOrGroup)));
            // A name with "#EXT#" counts as external, and a plain user counts as internal.
            AssertRejected(new PrincipalSchema { Domain = "internals" }, Principal("a_b.dk#EXT#@x.dk", PrincipalType.User), "can't have externals");
            AssertRejected(new PrincipalSchema { Domain = "externals" }, User(1), "can't have internals");
            AssertRejected(new PrincipalSchema { Mode = "users" }, Principal("g", PrincipalType.Group), "can only be users");
            AssertRejected(new PrincipalSchema { Mode = "groups" }, User(1), "can only be groups");
            // The test expects an InternalUserOrGroup principal to pass a groups-only field when
            // the Allow flag is set.
            Assert.True(new PrincipalSchema { Mode = "groups", AllowWizdomGroups = true }.IsValidMetadata(Principal("g", PrincipalType.InternalUserOrGroup)));
        }

        /// <summary>
        /// The label is set to "Owner" so the message can be checked to begin with the field's
        /// label, then the reason.
        /// </summary>
        static void AssertRejected(PrincipalSchema schema, object value, string reason)
        {
            schema.Label = "Owner";
            var e = Assert.Throws<InvalidMetadataException>(() => schema.IsValidMetadata(value));
            Assert.Contains("Owner " + reason, e.Message);
        }

        /// <summary>
        /// Principal fields make one row per principal, with ValueNumber set to PrincipalID. The
        /// input can be a PrincipalDto, a Principal array or JSON. An ID of 0, the default, throws
        /// in either form. A taxonomy term gives ValueText set to its Label and ValueTaxonomyId set
        /// to its Id. A term without a Label throws. GetValueObject rebuilds the Term from the row.
        /// </summary>
        [Fact]
        public void ListsOfPrincipalsAndTermsGiveOneValueEach()
        {
            var schema = new PrincipalSchema();
            Assert.Equal(7, schema.ToMetadataValues(new PrincipalDto { PrincipalID = 7 }).Single().ValueNumber);
            Assert.Equal(new int?[] { 1, 2 }, schema.ToMetadataValues(new[] { User(1), User(2) }).Select(v => v.ValueNumber));
            Assert.Throws<InvalidMetadataException>(() => schema.ToMetadataValues(new PrincipalDto()));
            Assert.Throws<InvalidMetadataException>(() => schema.ToMetadataValues("[{\"PrincipalID\":0}]"));
            Assert.Equal(3, schema.GetValueObject(new MetadataValue { ValueNumber = 3 }));

            var taxonomy = new TaxonomySchema();
            var term = taxonomy.ToMetadataValues("{\"Id\":\"t1\",\"Label\":\"One\"}").Single();
            Assert.Equal(("One", "t1"), (term.ValueText, term.ValueTaxonomyId));
            var terms = taxonomy.ToMetadataValues(new[] { new TaxonomySchema.Term { Id = "t1", Label = "One" }, new TaxonomySchema.Term { Id = "t2", Label = "Two" } });
            Assert.Equal(new[] { "t1", "t2" }, terms.Select(v => v.ValueTaxonomyId));
            Assert.Throws<InvalidMetadataException>(() => taxonomy.ToMetadataValues(new[] { new TaxonomySchema.Term { Id = "t1" } }));
            var read = (TaxonomySchema.Term)taxonomy.GetValueObject(term);
            Assert.Equal(("t1", "One"), (read.Id, read.Label));
        }

        /// <summary>
        /// All six properties of the platform's PrincipalDto are copied into the Principal.
        /// </summary>
        [Fact]
        public void PrincipalIsCopiedFromThePlatformsPrincipal()
        {
            var groupId = Guid.NewGuid();
            var principal = new Principal(new PrincipalDto
            {
                PrincipalID = 4, DisplayName = "Group", GroupId = groupId, LoginName = "group", Email = "g@x.dk", Type = PrincipalType.Group
            });

            Assert.Equal((4, "Group", groupId, "group", "g@x.dk", PrincipalType.Group),
                (principal.PrincipalID, principal.DisplayName, principal.GroupId, principal.LoginName, principal.Email, principal.Type));
        }

        /// <summary>
        /// User(id) gives a user principal with PrincipalID id. Principal(loginName, type) puts the
        /// same string in both name arguments, so a rule on either name sees it.
        /// </summary>
        static Principal User(int id) => new Principal(id, "user" + id, "User " + id, "user" + id + "@x.dk", null, PrincipalType.User);

        static Principal Principal(string loginName, int type) => new Principal(1, loginName, loginName, null, null, type);
    }
}
