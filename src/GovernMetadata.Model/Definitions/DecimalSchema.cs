/*
 * Describes a decimal metadata field. IsValidSchema checks the field's own bounds and default.
 * IsValidMetadata tests a candidate value against an inclusive range. ToMetadataValues turns an
 * accepted value into a single MetadataValue with ValueDecimal and ValueText filled. Parsing
 * follows the current culture's decimal rules.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using GovernMetadata.Model.Exceptions;
using GovernMetadata.Model.Values;

namespace GovernMetadata.Model.Definitions
{
    public class DecimalSchema : SchemaBase, ISchema
    {
        public string Type => "decimal";

        public Type Datatype => typeof(decimal);

        [JsonIgnore]
        public string DatabaseColumnName => "ValueDecimal";

        public string HelpText { get; set; }
        public decimal MinValue { get; set; } = decimal.MinValue;
        public decimal MaxValue { get; set; } = decimal.MaxValue;
        public decimal? Defaultvalue { get; set; }

        /// <summary>
        /// When the text has exactly one '.' and no ',', the dot is swapped for a comma before
        /// parsing, so "1.5" becomes "1,5". Text such as "1.000,5" or "1.2.3" is passed on
        /// unchanged. decimal.Parse throws on text it cannot read.
        /// </summary>
        public object GetValueObject(string input)
        {
            var charArray = input.ToCharArray();
            if (charArray.Count(x => x == '.') == 1 && !charArray.Contains(','))
                input = input.Replace(".", ",");

            return decimal.Parse(input);
        }

        public object GetDefaultValue()
        {
            if (Defaultvalue.HasValue)
                return Defaultvalue.Value;

            return null;
        }

        /// <summary>
        /// Throws instead of returning false, so a true result means every check passed. Equal
        /// bounds are rejected, and a default lying exactly on either bound is allowed.
        /// </summary>
        public bool IsValidSchema()
        {
            if (MinValue >= MaxValue)
                throw new InvalidMetadataSchemaException("Min value can not be larger or equal max value", this);

            if (Defaultvalue != null)
            {
                if (Defaultvalue < MinValue)
                    throw new InvalidMetadataSchemaException("Default value can't be smaller than minimum value", this);
                if (Defaultvalue > MaxValue)
                    throw new InvalidMetadataSchemaException("Default value can't be greater than maximum value", this);
            }

            return true;
        }

        /// <summary>
        /// A null value becomes "" here, so a required field fails on null or blank input while an
        /// optional null passes. A non-null blank string still reaches TryParse and fails. Both
        /// bounds are inclusive.
        /// </summary>
        public bool IsValidMetadata(object o)
        {
            string input = o?.ToString() + string.Empty;

            if (Required && string.IsNullOrWhiteSpace(input))
                return false;

            if (o == null)
                return true;

            var couldParse = decimal.TryParse(input, out decimal d);

            return couldParse && MinValue <= d && MaxValue >= d;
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
        /// A null value yields an empty MetadataValue, and text that does not parse throws
        /// InvalidMetadataException. ValueText holds the parsed number's own ToString form, not the
        /// raw input.
        /// </summary>
        MetadataValue ToMetadataValue(object o)
        {
            if (o == null)
                return new MetadataValue();

            if (decimal.TryParse(o.ToString(), out decimal d))
                return new MetadataValue { ValueDecimal = d, ValueText = d.ToString() };

            throw new InvalidMetadataException(o.ToString());
        }

        /// <summary>
        /// Reads only ValueDecimal; ValueText is not consulted.
        /// </summary>
        public object GetValueObject(MetadataValue metadataValue) => metadataValue.ValueDecimal;
    }
}
