/*
 * Entity for one item of an item type, owning its metadata, history and resource rows. The Create
 * factories stamp the creation time and creator. AddMetadata turns a raw value into validated
 * GM_Metadata rows using the schema JSON on a GM_MetadataDefinition. AddResource stores resource
 * data as JSON under a name that ResourceData later switches on. Both methods only add to
 * in-memory collections, so nothing reaches the database until the context saves.
 */
using GovernMetadata.Model.Exceptions;
using GovernMetadata.Model.Metadata.Schemas;
using GovernMetadata.Model.Resources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GovernMetadata.Model
{
    internal class GM_Item
    {
        public GM_Item()
        {
            Deleted = false;

            // The collections are created up front so the Add methods work on a new item before
            // anything is loaded.
            Metadata = new HashSet<GM_Metadata>();
            ItemHistory = new HashSet<GM_ItemHistory>();
            Resources = new HashSet<GM_Resource>();
        }

        public int Id { get; set; }

        public int ItemTypeId { get; set; }

        public bool Deleted { get; set; }

        public DateTimeOffset Created { get; set; }

        public int CreatedBy { get; set; }

        public DateTimeOffset? Modified { get; set; }

        public int? ModifiedBy { get; set; }



        internal virtual GM_ItemType ItemType { get; set; }

        internal virtual ICollection<GM_Metadata> Metadata { get; set; }

        internal virtual ICollection<GM_ItemHistory> ItemHistory { get; set; }

        internal virtual ICollection<GM_Resource> Resources { get; set; }


        public static GM_Item Create(GM_ItemType itemType, int createdByPrincipalId)
        {
            // Sets the navigation property and leaves ItemTypeId at 0, whereas the overload below
            // sets only the id.
            return new GM_Item
            {
                ItemType = itemType,
                Created = DateTimeOffset.UtcNow,
                CreatedBy = createdByPrincipalId
            };
        }

        public static GM_Item Create(int itemTypeId, int createdByPrincipalId)
        {
            return new GM_Item
            {
                ItemTypeId = itemTypeId,
                Created = DateTimeOffset.UtcNow,
                CreatedBy = createdByPrincipalId
            };
        }

        public void AddMetadata(GM_MetadataDefinition metadataDefinition, object value)
        {
            // The schema is re-parsed from its stored JSON on every call, and its "type" field
            // picks the concrete ISchema class.
            var schema = SchemaParser.Parse(metadataDefinition.Schema);

            // Invalid input throws before any row is added, so the item is left unchanged.
            if (!schema.IsValidMetadata(value)) throw new InvalidMetadataException(value);

            var values = schema.ToMetadataValues(value);

            foreach (var v in values)
            {
                // ItemId and Item stay unset here; the row is linked only by being added to this
                // item's Metadata.
                var metadata = new GM_Metadata
                {
                    MetadataName = metadataDefinition.MetadataName,
                    MetadataType = schema.Type,
                    MetadataDefinition = metadataDefinition
                };

                metadata.SetValue(v);

                Metadata.Add(metadata);
            }
        }

        public GM_Resource AddResource(string resourceTypeName, IResourceData resourceData)
        {
            // Data is serialized with default settings, unlike the camel-case schema JSON in
            // GM_MetadataDefinition.
            var resource = new GM_Resource
            {
                Name = resourceTypeName,
                Data = JsonConvert.SerializeObject(resourceData)
            };

            Resources.Add(resource);

            return resource;
        }
    }
}
