/*
 * Describes an integer metadata field, validating first and then converting like the decimal
 * schema, but keeping its default as text. IsValidSchema checks the bounds and that the default
 * parses. IsValidMetadata tests a candidate against the inclusive int range. ToMetadataValues
 * stores an accepted value in ValueNumber and ValueText.
 */
using System;
using Newtonsoft.Json;
using GovernMetadata.Model.Exceptions;
using GovernMetadata.Model.Values;

namespace GovernMetadata.Model.Definitions
{
    public class NumberSchema : SchemaBase, ISchema
    {
        public string Type => "number";

        public Type Datatype => typeof(int);

        [JsonIgnore]
        public string DatabaseColumnName => "ValueNumber";

        public string HelpText { get; set; }
        public int MinValue { get; set; } = int.MinValue;
        public int MaxValue { get; set; } = int.MaxValue;
        /// <summary>
        /// Kept as text and parsed on demand; IsValidSchema rejects non-blank text that is not an
        /// int.
        /// </summary>
        public string Defaultvalue { get; set; }

        /// <summary>
        /// int.Parse throws on non-integer text such as "1.5" and on values outside the int range.
        /// </summary>
        public object GetValueObject(string input)
        {
            return int.Parse(input);
        }

        /// <summary>
        /// Returns null for a null, blank or unparseable default, so callers get either a boxed int
        /// or null.
        /// </summary>
        public object GetDefaultValue()
        {
            if (int.TryParse(Defaultvalue, out int defInt))
                return defInt;

            return null;
        }

        public bool IsValidSchema()
        {
            if (MinValue >= MaxValue)
                throw new InvalidMetadataSchemaException("Min value can not be larger or equal max value", this);

            // A blank or whitespace default counts as no default and skips the range checks.
            if (!string.IsNullOrWhiteSpace(Defaultvalue))
            {
                if (int.TryParse(Defaultvalue, out int defaultValue))
                {
                    if (defaultValue < MinValue)
                        throw new InvalidMetadataSchemaException("Default value can't be smaller than minimum value", this);
                    if (defaultValue > MaxValue)
                        throw new InvalidMetadataSchemaException("Default value can't be greater than maximum value", this);
                }
                else
                {
                    throw new InvalidMetadataSchemaException("Default value is not a number", this);
                }
            }

            return true;
        }

        /// <summary>
        /// A null value becomes "" here, so a required field fails on null or blank input while an
        /// optional null passes. Bounds are inclusive: with MinValue 1 and MaxValue 10, "10"
        /// passes, while "11" and "abc" fail.
        /// </summary>
        public bool IsValidMetadata(object o)
        {
            string input = o?.ToString() + string.Empty;

            if (Required && string.IsNullOrWhiteSpace(input))
                return false;

            if (o == null)
                return true;

            var couldParse = int.TryParse(input, out int number);

            return couldParse && MinValue <= number && MaxValue >= number;
        }

        public System.Collections.Generic.IEnumerable<MetadataValue> ToMetadataValues(object o)
        {
            var metadata = ToMetadataValue(o);
            return new System.Collections.Generic.List<MetadataValue>
            {
                metadata
            };
        }

        /// <summary>
        /// A null value gives an empty MetadataValue, and unparseable text throws
        /// InvalidMetadataException carrying that text.
        /// </summary>
        MetadataValue ToMetadataValue(object o)
        {
            if (o == null)
                return new MetadataValue();

            if (int.TryParse(o.ToString(), out int i))
                return new MetadataValue { ValueNumber = i, ValueText = i.ToString() };

            throw new InvalidMetadataException(o.ToString());
        }

        /// <summary>
        /// Reads only ValueNumber; ValueText is not consulted.
        /// </summary>
        public object GetValueObject(MetadataValue metadataValue) => metadataValue.ValueNumber;
    }
}
