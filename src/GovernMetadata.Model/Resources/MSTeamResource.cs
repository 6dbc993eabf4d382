/*
 * Resource data read for the "$MSTeam" name, identified by a Guid. IsValid requires Id to differ
 * from Guid.Empty.
 */
using System;

namespace GovernMetadata.Model.Resources
{
    public class MSTeamResource : IResourceData
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Url { get; set; }

        public bool IsValid()
        {
            return Id != Guid.Empty;
        }
    }
}
