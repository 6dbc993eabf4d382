/*
 * Entity row recording one event for an item. It refers to the item and the event registration
 * only by their int ids, and keeps the event's data and a comment as strings.
 */
using System;

namespace GovernMetadata.Model
{
    internal class GM_EventHistory
    {
        public int Id { get; set; }

        public DateTimeOffset Created { get; set; }

        public int CreatedBy { get; set; }

        public string Comment { get; set; }

        public int ItemId { get; set; }

        public int EventRegistrationId { get; set; }

        public string EventData { get; set; }
    }
}
