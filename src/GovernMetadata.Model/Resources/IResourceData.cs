/*
 * Contract for named resource data with a URL and a self-check through IsValid.
 */
namespace GovernMetadata.Model.Resources
{
    public interface IResourceData
    {
        string Name { get; }
        string Url { get; }

        bool IsValid();
    }
}
