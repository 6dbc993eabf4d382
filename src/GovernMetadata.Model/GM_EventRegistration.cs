/*
 * Entity row binding an event name and a configuration string to an item type, with an Enabled
 * flag and a Name.
 */
namespace GovernMetadata.Model
{
    internal class GM_EventRegistration
    {
        /// <summary>
        /// New registrations start disabled, with an empty but non-null Name.
        /// </summary>
        public GM_EventRegistration()
        {
            Enabled = false;
            Name = "";
        }

        public int Id { get; set; }

        public int ItemTypeId { get; set; }

        public string EventName { get; set; }

        public string Configuration { get; set; }

        public bool Enabled { get; set; }

        public string Name { get; set; }


        internal virtual GM_ItemType ItemType { get; set; }
    }
}
