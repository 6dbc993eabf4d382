/*
 * Defines a date field stored as a DateTimeOffset in the ValueDate column, with a readable copy of
 * the date written to ValueText. The default is chosen by the mode string Defaultvalue, which is
 * one of "none", "today" or "selected", and only the "selected" mode uses DefaultvalueDate.
 * IsValidSchema enforces both rules by throwing. Values are parsed from their string form on the
 * way in and returned from ValueDate on the way out.
 */
using GovernMetadata.Model.Values;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using GovernMetadata.Model.Exceptions;

namespace GovernMetadata.Model.Definitions
{
    public class DateTimeSchema : SchemaBase, ISchema
    {
        public string Type { get { return "datetime"; } }
        public Type Datatype { get { return typeof(DateTimeOffset); } }
        [JsonIgnore]
        public string DatabaseColumnName { get { return "ValueDate"; } }
        public string HelpText { get; set; }
        /// <summary>
        /// Starts at "none" so a freshly created schema passes IsValidSchema without further setup.
        /// </summary>
        public string Defaultvalue { get; set; } = "none";
        public DateTimeOffset? DefaultvalueDate { get; set; }
        public bool Dateonly { get; set; }

        public object GetValueObject(string input)
        {
            // Throws FormatException for text that DateTimeOffset cannot parse under the current
            // culture.
            return DateTimeOffset.Parse(input);
        }

        public object GetDefaultValue()
        {
            switch(Defaultvalue)
            {
                case "none":
                    return null;
                case "today":
                    // Evaluated on each call, so the default is the current UTC instant at that
                    // moment, not a fixed value.
                    return DateTimeOffset.UtcNow;
                case "selected":
                    return DefaultvalueDate;
            }
            // Reached for any mode outside the three cases. IsValidSchema rejects such modes, so
            // this only matters for a schema that was never validated.
            return null;
        }

        public bool IsValidSchema()
        {
            var dropdownOptions = new List<string>() { "none", "today", "selected" };
            // The comparison is exact and case-sensitive, so "Today" fails.
            if (!dropdownOptions.Contains(Defaultvalue))
            {
                throw new InvalidMetadataSchemaException("Default value is not one of the possible values", this);
            }

            if(Defaultvalue == "selected")
            {
                if (DefaultvalueDate == null)
                {
                    // With mode "selected", GetDefaultValue returns DefaultvalueDate, so that date
                    // must be set.
                    throw new InvalidMetadataSchemaException("You must select a date when 'Default value' is 'Select Date'", this);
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

            if (DateTimeOffset.TryParse(o.ToString(), out DateTimeOffset value))
            {
                // value.Date drops the time of day in the value's own offset, and ToLongDateString
                // formats the date with the current culture, so the text copy depends on the
                // server locale.
                return new MetadataValue() { ValueDate = value, ValueText = value.Date.ToLongDateString() };
            }

            throw new InvalidMetadataException(o.ToString());
        }

        public object GetValueObject(MetadataValue metadataValue)
        {
            return metadataValue.ValueDate;
        }
    }
}
