/*
 * Holds the Required flag and label shared by the schema types; Required makes null or blank
 * values fail validation.
 */
namespace GovernMetadata.Model.Definitions
{
    public abstract class SchemaBase
    {
        public bool Required { get; set; }
        public string Label { get; set; }
    }
}
