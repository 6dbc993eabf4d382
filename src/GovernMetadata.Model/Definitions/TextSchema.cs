/*
 * Defines a single-line text field stored in the ValueText column, with an optional regular
 * expression that values must match in full. IsValidSchema checks that the pattern compiles and
 * that a non-null default matches it. IsValidMetadata adds a 512-character limit and applies the
 * pattern to the value's string form.
 */
using GovernMetadata.Model.Values;
using Newtonsoft.Json;
using System.Collections.Generic;
using GovernMetadata.Model.Exceptions;
using System.Text.RegularExpressions;
using System;

namespace GovernMetadata.Model.Definitions
{
    public class TextSchema : SchemaBase, ISchema
    {
        public string Type { get { return "text"; } }
        public Type Datatype { get { return typeof(string); } }
        [JsonIgnore]
        public string DatabaseColumnName { get { return "ValueText"; } }
        public string Placeholder { get; set; }
        public string HelpText { get; set; }
        public string Defaultvalue { get; set; }
        public string Regex { get; set; }
        public string RegexErrorMessage { get; set; }

        public object GetValueObject(string input)
        {
            return input;
        }

        public object GetDefaultValue()
        {
            if(!string.IsNullOrWhiteSpace(Defaultvalue))
            {
                return Defaultvalue;
            }

            return null;
        }

        public bool IsValidSchema()
        {
            if (!string.IsNullOrWhiteSpace(Regex))
            {
                try
                {
                    // Matching against an empty string forces the pattern to be parsed; an invalid
                    // pattern throws ArgumentException here.
                    System.Text.RegularExpressions.Regex.Match("", Regex);
                }
                catch (System.ArgumentException)
                {
                    throw new InvalidMetadataSchemaException("Regex is not a valid regex expression", this);
                }

                // IsMatch alone is used here, so a default only needs to contain a match, not be
                // one in full. An empty default "" is still checked, while null is skipped.
                if (Defaultvalue != null && !System.Text.RegularExpressions.Regex.IsMatch(Defaultvalue, Regex))
                {
                    throw new InvalidMetadataSchemaException("Default value doesn't match regex", this);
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

            string value = o?.ToString() ?? "";

            // The limit applies only to text with a non-whitespace character, and it throws rather
            // than returning false.
            if (!string.IsNullOrWhiteSpace(value))
            {
                if (value.Length > 512)
                {
                    throw new InvalidMetadataException(o, "Value length can not exceed 512");
                }
            }

            // An optional field skips the pattern for empty input, but a Required field tests even
            // "" against it.
            if (!string.IsNullOrWhiteSpace(Regex) && (Required || value.Length > 0))
            {
                Regex regex = new Regex(Regex);
                // Full-match test: the first match must be as long as the value. With the pattern
                // "[0-9]+", "123" passes, while "12a" fails because the first match "12" has
                // length 2, not 3.
                return regex.IsMatch(value) && regex.Match(value).Length == value.Length;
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

            return new MetadataValue() { ValueText = o.ToString() };
        }

        public object GetValueObject(MetadataValue metadataValue)
        {
            return metadataValue.ValueText;
        }
    }
}
