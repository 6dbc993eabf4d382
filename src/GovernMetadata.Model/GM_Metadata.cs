/*
 * Entity row holding one stored metadata value, with one nullable column per kind of value. A
 * schema's DatabaseColumnName names the column it uses, such as ValueText for email and radio
 * fields.
 */
using GovernMetadata.Model.Values;
using System;

namespace GovernMetadata.Model
{
    internal class GM_Metadata
    {
        public int Id { get; set; }

        public int ItemId { get; set; }

        public string MetadataName { get; set; }

        public string MetadataType { get; set; }

        public decimal? ValueDecimal { get; set; }

        public DateTimeOffset? ValueDate { get; set; }

        public string ValueText { get; set; }

        public string ValueTextFull { get; set; }

        public bool? ValueChecked { get; set; }

        public int? ValueNumber { get; set; }

        public string ValueTaxonomyId { get; set; }

        internal virtual GM_Item Item { get; set; }

        internal virtual GM_MetadataDefinition MetadataDefinition { get; set; }

        public void SetValue(MetadataValue value)
        {
            // All seven value properties are copied by name, so unused columns are overwritten
            // with null.
            value.ApplyTo(this);
        }
    }
}
