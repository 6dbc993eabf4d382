/*
 * Describes a single-choice metadata field whose value must be one of Options. The value is stored
 * as text in ValueText and goes through the same validate-then-convert path in GM_Item.AddMetadata
 * as the other schemas.
 */
using GovernMetadata.Model.Exceptions;
using GovernMetadata.Model.Values;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GovernMetadata.Model.Definitions
{
    public class RadioSchema : SchemaBase, ISchema
    {
        public string Type => "radio";

        public Type Datatype => typeof(string);

        [JsonIgnore]
        public string DatabaseColumnName => "ValueText";

        public string HelpText { get; set; }
        public string Defaultvalue { get; set; }

        /// <summary>
        /// Starts empty, and with no options every non-null value fails IsValidMetadata.
        /// </summary>
        public List<string> Options { get; set; } = new List<string>();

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
            // This check is case-sensitive, while IsValidMetadata ignores case. With Options
            // ["Yes","No"], a default of "yes" throws here, yet the value "yes" is accepted.
            if (!string.IsNullOrWhiteSpace(Defaultvalue) && !Options.Contains(Defaultvalue))
                throw new InvalidMetadataSchemaException("Default value is not one of the possible values", this);
            return true;
        }

        public bool IsValidMetadata(object o)
        {
            if (Required && o == null)
                return false;

            if (o == null)
                return true;

            // Compares lower-cased text, so "NO" matches the option "No". Unlike EmailSchema there
            // is no shortcut for an empty string, which passes only if it is itself an option.
            return Options.Any(x => x.ToLower() == o.ToString().ToLower());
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
