/*
 * Contract for a named resource whose payload is exposed as an untyped object.
 */
namespace GovernMetadata.Model.Resources
{
    public interface IResource
    {
        string Name { get; }
        object Data { get; }
    }
}
