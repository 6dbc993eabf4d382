/*
 * Entity row attaching a named JSON payload to an item. Name decides how ResourceData reads Data
 * back.
 */
namespace GovernMetadata.Model
{
    internal class GM_Resource
    {
        public int Id { get; set; }

        public int ItemId { get; set; }

        public string Name { get; set; }

        public string Data { get; set; }

        internal virtual GM_Item Item { get; set; }
    }
}
