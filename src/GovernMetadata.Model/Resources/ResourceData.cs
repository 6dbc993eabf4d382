/*
 * Rebuilds typed resource data from a resource name and either a JSON string or an object. Only
 * the exact name "$MSTeam" yields MSTeamResource; every other name, including null, yields a
 * CustomResource.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GovernMetadata.Model.Resources
{
    public static class ResourceData
    {
        public static IResourceData GetResourceData(string name, string resourceDataString)
        {
            switch (name)
            {
                case "$MSTeam": return JsonConvert.DeserializeObject<MSTeamResource>(resourceDataString);

                default: return JsonConvert.DeserializeObject<CustomResource>(resourceDataString);
            }
        }

        public static IResourceData GetResourceData(string name, object resourceDataObject)
        {
            switch (name)
            {
                // Round-trips through JSON, so any object with matching property names becomes an
                // MSTeamResource.
                case "$MSTeam": return JsonConvert.DeserializeObject<MSTeamResource>(JsonConvert.SerializeObject(resourceDataObject));

                default:
                    var result = new CustomResource();

                    // Values are stored as JSON tokens, not plain CLR values. An object that does
                    // not serialize to a JSON object makes FromObject throw.
                    foreach (var p in JObject.FromObject(resourceDataObject).Properties())
                        result[p.Name] = p.Value;

                    return result;
            }
        }
    }
}
