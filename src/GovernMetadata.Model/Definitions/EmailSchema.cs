/*
 * Describes an email-typed metadata field. It checks the schema's default value and incoming
 * values against an email pattern, and converts a value to and from the single ValueText column
 * that stores it. GM_Item.AddMetadata parses a definition into this type, calls IsValidMetadata,
 * and then stores the one MetadataValue that ToMetadataValues returns.
 */
using GovernMetadata.Model.Exceptions;
using GovernMetadata.Model.Values;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace GovernMetadata.Model.Definitions
{
    public class EmailSchema : SchemaBase, ISchema
    {
        public string Type => "email";

        public Type Datatype => typeof(string);

        [JsonIgnore]
        public string DatabaseColumnName => "ValueText";

        public string Placeholder { get; set; }
        public string HelpText { get; set; }
        public string Defaultvalue { get; set; }


        public object GetValueObject(string input)
        {
            return input;
        }

        public object GetDefaultValue()
        {
            if (!string.IsNullOrWhiteSpace(Defaultvalue))
                return Defaultvalue;
            return null;
        }

        public bool IsValidSchema()
        {
            // An invalid default throws instead of returning false, so callers get either true or
            // an exception.
            if (!string.IsNullOrWhiteSpace(Defaultvalue) && !getEmailRegex().IsMatch(Defaultvalue))
                throw new InvalidMetadataSchemaException("Default value is not an email", this);
            return true;
        }

        public bool IsValidMetadata(object o)
        {
            if (Required && o == null)
                return false;

            if (o == null)
                return true;

            var convertedValue = o.ToString();

            // An empty string passes even when Required, because the check above rejects only
            // null.
            if (string.IsNullOrEmpty(convertedValue))
                return true;

            return getEmailRegex().IsMatch(convertedValue);
        }

        private Regex getEmailRegex()
        {
            // A match needs at least one local character, an '@', domain characters, a dot, and
            // two to four letters ending the string, ignoring case. A final part of five or more
            // letters fails.
            return new Regex(@"[a-z0-9._%+-]+@[a-z0-9.-]+\.[a-z]{2,4}$", RegexOptions.IgnoreCase);
        }

        public IEnumerable<MetadataValue> ToMetadataValues(object o)
        {
            return new List<MetadataValue>
            {
                ToMetadataValue(o)
            };
        }

        private MetadataValue ToMetadataValue(object o)
        {
            // Null becomes a MetadataValue with every column null, so one row is still produced.
            if (o == null)
                return new MetadataValue();

            return new MetadataValue { ValueText = o.ToString() };
        }

        public object GetValueObject(MetadataValue metadataValue)
        {
            return metadataValue.ValueText;
        }
    }
}
