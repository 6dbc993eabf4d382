/*
 * Join entity placing one metadata definition on an item type, with SortOrder as an int ordering
 * value.
 */
namespace GovernMetadata.Model
{
    internal class GM_ItemTypeMetadataDefinitionBinding
    {
        public int Id { get; set; }

        public int ItemTypeId { get; set; }

        public int SortOrder { get; set; }


        internal virtual GM_ItemType ItemType { get; set; }

        internal virtual GM_MetadataDefinition MetadataDefinition { get; set; }
    }
}
