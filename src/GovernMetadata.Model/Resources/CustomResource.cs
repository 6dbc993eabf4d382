using Newtonsoft.Json;
using System.Collections.Generic;

namespace GovernMetadata.Model.Resources
{
    public class CustomResource : Dictionary<string, object>, IResourceData
    {
        public string Name { get; set; }

        public string Url { get; set; }

        public bool IsValid()
        {
            return true;
        }
    }
}
