/*
 * Resource data with an int id, name and url. IsValid rejects an Id of 0 or below.
 */
namespace GovernMetadata.Model.Resources
{
    public class NoticeboardItem : IResourceData
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Url { get; set; }

        public bool IsValid()
        {
            return Id > 0;
        }
    }
}
