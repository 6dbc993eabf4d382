/*
 * Entity holding a named metadata field definition whose Schema column stores an ISchema as JSON.
 * It links to the metadata rows that use it and to item-type bindings.
 */
using GovernMetadata.Model.Definitions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;

namespace GovernMetadata.Model
{
    internal class GM_MetadataDefinition
    {
        public GM_MetadataDefinition()
        {
            Deleted = false;

            Metadata = new HashSet<GM_Metadata>();
            ItemTypeMetadataDefinitionBindings = new HashSet<GM_ItemTypeMetadataDefinitionBinding>();
        }

        public int Id { get; set; }

        public string Schema { get; set; }

        public string MetadataName { get; set; }

        public bool Deleted { get; set; }



        internal virtual ICollection<GM_Metadata> Metadata { get; set; }

        internal virtual ICollection<GM_ItemTypeMetadataDefinitionBinding> ItemTypeMetadataDefinitionBindings { get; set; }


        public static GM_MetadataDefinition Create(string name, ISchema metadataDefinition)
        {
            // Camel-case names give JSON such as "type":"email". Properties marked JsonIgnore,
            // like DatabaseColumnName, are left out, and SchemaParser.Parse uses the "type" value
            // to choose the class to read the JSON back into.
            var serializeSettings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            return new GM_MetadataDefinition
            {
                MetadataName = name,
                Schema = JsonConvert.SerializeObject(metadataDefinition, serializeSettings)
            };
        }
    }
}
