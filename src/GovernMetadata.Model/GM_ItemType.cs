/*
 * Entity for an item type, owning its items, its event registrations and the bindings that attach
 * metadata definitions to it. AddNewMetadataDefinition creates a definition and binds it in one
 * step.
 */
using GovernMetadata.Model.Definitions;
using System.Collections.Generic;

namespace GovernMetadata.Model
{
    internal class GM_ItemType
    {
        public GM_ItemType()
        {
            Items = new HashSet<GM_Item>();
            EventRegistrations = new HashSet<GM_EventRegistration>();
            MetadataDefinitionBindings = new HashSet<GM_ItemTypeMetadataDefinitionBinding>();
        }

        public int Id { get; set; }

        public string Name { get; set; }



        internal virtual ICollection<GM_Item> Items { get; set; }

        internal virtual ICollection<GM_EventRegistration> EventRegistrations { get; set; }

        internal virtual ICollection<GM_ItemTypeMetadataDefinitionBinding> MetadataDefinitionBindings { get; set; }


        public static GM_ItemType Create(string name)
        {
            return new GM_ItemType
            {
                Name = name
            };
        }

        public GM_MetadataDefinition AddNewMetadataDefinition<T>(string name, T metadataDefinition) where T : ISchema
        {
            // The schema object becomes camel-case JSON that SchemaParser.Parse later reads back.
            var result = GM_MetadataDefinition.Create(name, metadataDefinition);

            // The binding's ItemType and SortOrder are left unset, so SortOrder stays 0; the
            // binding joins this type only through this collection.
            MetadataDefinitionBindings.Add(new GM_ItemTypeMetadataDefinitionBinding
            {
                MetadataDefinition = result
            });

            return result;
        }
    }
}
