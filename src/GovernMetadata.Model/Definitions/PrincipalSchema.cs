/*
 * Defines a people-picker field whose value is one or more Principal objects. They are stored as
 * principal IDs in the ValueNumber column, with one MetadataValue per principal. Input may be a
 * JSON string or any object, which is first serialized to JSON and then read as either a single
 * principal or a list. IsValidSchema checks the Domain and Mode strings, then runs the same rule
 * set against the configured default that IsValidMetadata applies to values.
 * ValidateDataAgainstSchema signals a rule breach by throwing InvalidMetadataException with a
 * message that starts with Label.
 */
using GovernMetadata.Model.Values;
using Newtonsoft.Json;
using System.Collections.Generic;
using GovernMetadata.Model.Exceptions;
using System;
using Meldevia365.BLL.Objects;
using System.Linq;
using GovernMetadata.Model.Model;

namespace GovernMetadata.Model.Definitions
{
    public class PrincipalSchema : SchemaBase, ISchema
    {
        [JsonIgnore]
        private string _dynamicDatabaseColumnName { get; set; } = "ValueNumber";

        public string Type { get { return "principal"; } }
        public Type Datatype { get { return typeof(List<Model.Principal>); } }
        public string HelpText { get; set; }
        public string Placeholder { get; set; }
        [JsonIgnore]
        public string DatabaseColumnName { get { return _dynamicDatabaseColumnName; } }
        public List<Model.Principal> Defaultvalue { get; set; }
        public bool AllowMultiple { get; set; }
        public bool AllowEveryone { get; set; }
        public bool AllowExternalsAndInternals { get; set; }
        public bool AllowWizdomGroups { get; set; }
        /// <summary>
        /// Must be exactly "internals", "externals" or "all". IsValidSchema throws for anything
        /// else, including null or a different letter case. Mode follows the same rule with
        /// "users", "groups" or "all".
        /// </summary>
        public string Domain { get; set; } = "all";//internals, externals, all
        public string Mode { get; set; } = "all";//groups, users, all

        public object GetValueObject(string input)
        {
            return input;
        }

        public object GetDefaultValue()
        {
            // An empty list counts as no default, so both null and [] return null.
            if (Defaultvalue != null
                && Defaultvalue.Any())
            {
                return Defaultvalue;
            }

            return null;
        }

        public bool IsValidSchema()
        {
            var domainOptions = new List<string>() { "internals", "externals", "all" };
            // Where(...).Count() != 1 is an exact, case-sensitive membership test, so a null
            // Domain matches nothing and throws.
            if (domainOptions.Where(option => option.Equals(Domain)).Count() != 1)
            {
                throw new InvalidMetadataSchemaException("Domain must be one of the valid options", this);
            }

            var modeOptions = new List<string>() { "users", "groups", "all" };
            if (modeOptions.Where(option => option.Equals(Mode)).Count() != 1)
            {
                throw new InvalidMetadataSchemaException("Mode must be one of the valid options", this);
            }

            if (Defaultvalue != null)
            {
                try
                {
                    // Reuses the value rules, so a default holding two principals fails when
                    // AllowMultiple is false.
                    ValidateDataAgainstSchema(Defaultvalue);

                }
                catch (InvalidMetadataException e)
                {
                    if (string.IsNullOrWhiteSpace(Label))
                    {
                        throw new InvalidMetadataSchemaException(e.Message, this);
                    }
                    // Swaps in "Defaultvalue" so the message names the default. With Label
                    // "Owner", "Owner can't contain multiple" becomes "Defaultvalue can't contain
                    // multiple". Every occurrence of the label text is replaced.
                    throw new InvalidMetadataSchemaException(e.Message.Replace(Label, "Defaultvalue"), this);
                }
            }

            return true;
        }

        public bool IsValidMetadata(object o)
        {
            List<Principal> principals = null;

            string serializedPrincipals = o is string ? o.ToString() : JsonConvert.SerializeObject(o);

            try
            {
                // A JSON object parses here. A JSON array makes the deserializer throw, and that
                // exception is swallowed so the list attempt can run.
                var principal = JsonConvert.DeserializeObject<Principal>(serializedPrincipals);
                if (principal != null)
                {
                    principals = new List<Principal>() { principal };
                }
            }
            catch (Exception)
            {
            }

            try
            {
                // Runs even after the single attempt succeeded. For an object it throws and is
                // swallowed, which keeps the single principal; for an array it replaces the
                // result.
                var principalsList = JsonConvert.DeserializeObject<List<Principal>>(serializedPrincipals);
                if (principalsList != null)
                {
                    principals = principalsList;
                }
            }
            catch (Exception)
            {

            }

            if (principals != null)
            {

                // Rule breaches throw instead of returning false, so callers must handle both
                // outcomes.
                ValidateDataAgainstSchema(principals);
            }

            // Null input serializes to "null" and parses to nothing. When Required, null,
            // unparseable text or [] all give false; otherwise the result is true whenever no rule
            // threw.
            return !Required || (principals != null && principals.Count > 0);
        }

        private void ValidateDataAgainstSchema(List<Principal> principals)
        {
            // Rules run in this order and the first breach throws, so a list that breaks several
            // rules reports only the earliest.
            if (!AllowMultiple && principals.Count > 1)
            {
                throw new InvalidMetadataException(Label + " can't contain multiple");
            }

            var containsEverybody = principals.Where(value => value.LoginName != null && value.LoginName.Equals("Everybody")).Count() >= 1;
            if (!AllowEveryone && containsEverybody)
            {
                throw new InvalidMetadataException(Label + " can't contain 'Everyone'");
            }

            var containsExternalsAndInternals = principals.Where(value => value.LoginName != null
            && (value.LoginName.Equals("Externals") || value.LoginName.Equals("Internals"))).Count() >= 1;
            if (!AllowExternalsAndInternals && containsExternalsAndInternals)
            {
                throw new InvalidMetadataException(Label + " can't contain 'Externals' or 'Internals'");
            }

            // One flag blocks both principal types. InternalUserOrGroup also counts as a group
            // under Mode "groups" below.
            var containsWizdomGroup = principals.Where(value => value.Type == PrincipalType.WizdomGroup
            || value.Type == PrincipalType.InternalUserOrGroup).Count() >= 1;
            if (!AllowWizdomGroups && containsWizdomGroup)
            {
                throw new InvalidMetadataException(Label + " can't contain Wizdom Groups");
            }

            if (Domain.Equals("internals"))
            {
                // A login name containing "#EXT#@" is treated as external. Domain "externals" uses
                // the opposite test, so there every principal must contain it.
                var containsExternal = principals.Where(value => value.LoginName.Contains("#EXT#@")).Count() >= 1;

                if (containsExternal)
                {
                    throw new InvalidMetadataException(Label + " can't have externals");
                }
            }

            if (Domain.Equals("externals"))
            {
                var containsInternal = principals.Where(value => !value.LoginName.Contains("#EXT#@")).Count() >= 1;

                if (containsInternal)
                {
                    throw new InvalidMetadataException(Label + " can't have internals");
                }
            }

            if (Mode.Equals("users"))
            {
                // Mode "users" accepts only PrincipalType.User, so InternalUserOrGroup is rejected
                // here.
                var containsNotUser = principals.Where(value => value.Type != PrincipalType.User).Count() >= 1;

                if (containsNotUser)
                {
                    throw new InvalidMetadataException(Label + " can only be users");
                }
            }

            if (Mode.Equals("groups"))
            {
                var containsNotGroup = principals.Where(value => value.Type != PrincipalType.Group
                && value.Type != PrincipalType.InternalUserOrGroup).Count() >= 1;

                if (containsNotGroup)
                {
                    throw new InvalidMetadataException(Label + " can only be groups");
                }
            }
        }

        public IEnumerable<MetadataValue> ToMetadataValues(object o)
        {
            List<MetadataValue> values = new List<MetadataValue>();
            if(o == null)
            {
                values.Add(new MetadataValue());
                return values;     
            }

            // Uses the same JSON normalisation as IsValidMetadata, but reads into PrincipalDto,
            // whose PrincipalID becomes ValueNumber.
            string serializedPrincipals = o is string ? o.ToString() : JsonConvert.SerializeObject(o);

            try
            {
                var principal = JsonConvert.DeserializeObject<PrincipalDto>(serializedPrincipals);
                // An ID of 0 is rejected. The throw is caught just below, which sends the input on
                // to the list attempt instead of failing at once.
                if (principal.PrincipalID == 0)
                {
                    throw new InvalidMetadataException(JsonConvert.SerializeObject(principal));
                }
                values.Add(new MetadataValue() { ValueNumber = principal.PrincipalID });
            }
            catch (Exception)
            {

            }

            if (!values.Any())
            {
                try
                {
                    var principals = JsonConvert.DeserializeObject<List<PrincipalDto>>(serializedPrincipals);
                    // For example, [{"PrincipalID":5},{"PrincipalID":9}] yields two values with
                    // ValueNumber 5 and 9, and [] yields an empty list. Any entry with ID 0 aborts
                    // the whole list.
                    foreach (var principal in principals)
                    {
                        if (principal.PrincipalID == 0)
                        {
                            throw  new InvalidMetadataException(JsonConvert.SerializeObject(principal));                          
                        }
                        values.Add(new MetadataValue() { ValueNumber = principal.PrincipalID });
                    }
                }
                catch (Exception)
                {
                    // Every failure here, including a zero ID or a JSON object that cannot be read
                    // as a list, is rethrown with the full serialized input as the message.
                    throw new InvalidMetadataException(serializedPrincipals);
                }
            }

            return values;
        }

        public object GetValueObject(MetadataValue metadataValue)
        {
            // Returns the stored principal ID held in this single MetadataValue.
            return metadataValue.ValueNumber;
        }
    }
}
