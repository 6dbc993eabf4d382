using GovernMetadata.Model.Values;
using Newtonsoft.Json;
using System.Collections.Generic;
using GovernMetadata.Model.Exceptions;
using System;

namespace GovernMetadata.Model.Definitions
{
    public class ImageSchema : SchemaBase, ISchema
    {
        public string Type { get { return "image"; } }
        public Type Datatype { get { return typeof(string); } }
        [JsonIgnore]
        public string DatabaseColumnName { get { return "ValueText"; } }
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
            return true;
        }

        public bool IsValidMetadata(object o)
        {
            if (Required && o == null)
            {
                return false;
            }
            if (o == null)
            {
                return true;
            }
            var value = o.ToString();
            // An empty string passes even when Required, because the Required check above only
            // catches null.
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }
            if (!value.ToLower().StartsWith("https://") && !value.ToLower().StartsWith("http://"))
            {
                return false;
            }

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

            // No URL check happens here; only IsValidMetadata enforces the prefix.
            return new MetadataValue() { ValueText = o.ToString() };
        }

        public object GetValueObject(MetadataValue metadataValue)
        {
            return metadataValue.ValueText;
        }
    }
}
