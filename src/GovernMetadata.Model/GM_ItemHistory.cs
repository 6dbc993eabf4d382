/*
 * Entity row holding one comment in an item's history, with its creation time and creator id,
 * linked to the item through ItemId.
 */
using System;

namespace GovernMetadata.Model
{
    internal class GM_ItemHistory
    {
        public int Id { get; set; }

        public DateTimeOffset Created { get; set; }

        public int CreatedBy { get; set; }

        public string Comment { get; set; }

        public int ItemId { get; set; }


        internal virtual GM_Item Item { get; set; }
    }
}
