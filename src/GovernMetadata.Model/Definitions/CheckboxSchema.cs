/*
 * Defines a yes/no metadata field whose value is a bool stored in the ValueChecked column. The
 * configuration check rejects a non-blank default that bool.Parse cannot read. The per-value check
 * only enforces Required against null. Incoming values pass through their string form into one
 * MetadataValue, and GetValueObject(MetadataValue) reads the same ValueChecked property back.
 */
using GovernMetadata.Model.Values;
using Newtonsoft.Json;
using System.Collections.Generic;
using GovernMetadata.Model.Exceptions;
using System;

namespace GovernMetadata.Model.Definitions
{
    public class CheckboxSchema : SchemaBase, ISchema
    {
        public string Type { get { return "checkbox"; } }
        public Type Datatype { get { return typeof(bool); } }
        [JsonIgnore]
        public string DatabaseColumnName { get { return "ValueChecked"; } }
        public string HelpText { get; set; }
        public string Defaultvalue { get; set; }

        public object GetValueObject(string input)
        {
            // Accepts "true" or "false" in any letter case and throws for other text, so bad input
            // surfaces as an exception rather than null.
            return bool.Parse(input);
        }

        public object GetDefaultValue()
        {
            // A blank or unreadable default yields null rather than false, so here "no default"
            // and an unparseable default look the same.
            if (bool.TryParse(Defaultvalue, out bool value))
            {
                return value;
            }

            return null;
        }

        public bool IsValidSchema()
        {
            if (!string.IsNullOrWhiteSpace(Defaultvalue))
            {
                try
                {
                    bool.Parse(Defaultvalue);
                }
                catch(Exception)
                {
                    // Any parse failure is rethrown as a schema exception that carries this
                    // schema.
                    throw new InvalidMetadataSchemaException("Default value isn't a boolean", this);
                }
            }
            return true;
        }

        public bool IsValidMetadata(object o)
        {
            if (Required && o == null)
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

            // Going through ToString lets a boxed bool work: true.ToString() gives "True", which
            // TryParse accepts. Text such as "yes" falls through to the exception below.
            if (bool.TryParse(o.ToString(), out bool value))
            {
                return new MetadataValue() { ValueChecked = value };
            }

            throw new InvalidMetadataException(o.ToString());
        }

        public object GetValueObject(MetadataValue metadataValue)
        {
            return metadataValue.ValueChecked;
        }
    }
}
