/*
 * Defines a multi-line text field whose value is stored as a string in the ValueTextFull column.
 * NumberOfLines, which must be at least 1, is the only setting IsValidSchema checks. The per-value
 * check only enforces Required against null and applies no length limit, unlike TextSchema. Values
 * are stored and read back as their ToString text.
 */
using GovernMetadata.Model.Values;
using Newtonsoft.Json;
using System.Collections.Generic;
using GovernMetadata.Model.Exceptions;
using System;

namespace GovernMetadata.Model.Definitions
{
    public class TextAreaSchema : SchemaBase, ISchema
    {
        public string Type { get { return "textarea"; } }
        public Type Datatype { get { return typeof(string); } }
        [JsonIgnore]
        public string DatabaseColumnName { get { return "ValueTextFull"; } }
        /// <summary>
        /// Defaults to 1 so a new schema passes IsValidSchema; 0 or any negative count throws
        /// there.
        /// </summary>
        public int NumberOfLines { get; set; } = 1;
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
            {
                return Defaultvalue;
            }

            return null;
        }

        public bool IsValidSchema()
        {
            if (NumberOfLines <= 0)
            {
                throw new InvalidMetadataSchemaException("Number of lines must not be 0 or negative", this);
            }

            return true;
        }

        public bool IsValidMetadata(object o)
        {
            if (Required && o == null)
            {
                return false;
            }

            // An empty string passes even when Required; only null is rejected.
            return true;
        }

        public IEnumerable<MetadataValue> ToMetadataValues(object o)
        {
            return new List<MetadataValue>() { ToMetadataValue(o) };
        }

        private MetadataValue ToMetadataValue(object o)
        {
            if (o == null)
            {
                return new MetadataValue();
            }

            // Non-string input is stored as its ToString text, so reading it back yields a string,
            // not the original object.
            return new MetadataValue() { ValueTextFull = o.ToString() };
        }

        public object GetValueObject(MetadataValue metadataValue)
        {
            return metadataValue.ValueTextFull;
        }
    }
}
