/*
 * MetadataValue carries one value across the typed value columns and moves it to and from a
 * GM_Metadata entity or a raw data record. Each conversion reflects over MetadataValue's own
 * public properties and matches them by name. Because of this, GM_Metadata, this class and the
 * record columns must keep the same property names and compatible types.
 */
using GovernMetadata.Model.Exceptions;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

namespace GovernMetadata.Model.Values
{
    public class MetadataValue
    {
        public DateTimeOffset? ValueDate { get; set; }

        public decimal? ValueDecimal { get; set; }

        public string ValueText { get; set; }

        public string ValueTextFull { get; set; }

        public bool? ValueChecked { get; set; }

        public int? ValueNumber { get; set; }

        public string ValueTaxonomyId { get; set; }

        internal void ApplyTo(GM_Metadata destination)
        {
            var destinationType = destination.GetType();

            foreach (var propertyInfo in this.GetType().GetProperties())
            {
                // If GM_Metadata has no property with this name, GetProperty returns null and the
                // call fails.
                destinationType.GetProperty(propertyInfo.Name).SetValue(destination, propertyInfo.GetValue(this));
            }
        }

        internal static MetadataValue FromGM_Metadata(GM_Metadata source)
        {
            var result = new MetadataValue();

            var resultType = result.GetType();
            var sourceType = source.GetType();

            foreach (var propertyInfo in resultType.GetProperties())
            {
                var sourcePropinfo = sourceType.GetProperty(propertyInfo.Name);

                propertyInfo.SetValue(result, sourcePropinfo.GetValue(source));
            }


            return result;
        }

        internal static MetadataValue FromDataRecord(IDataRecord row)
        {
            var result = new MetadataValue();

            foreach (var propertyInfo in result.GetType().GetProperties())
            {
                // The record needs a column named after each property. Database NULL becomes null,
                // and any other value must already have the property's type, because SetValue does
                // not convert it.
                var value = row[propertyInfo.Name];
                if (value == DBNull.Value)
                    value = null;

                propertyInfo.SetValue(result, value);
            }

            return result;
        }
    }
}
