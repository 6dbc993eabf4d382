// Stand-in for the product platform Meldevia365.BLL: the principal objects GovernMetadata.Model reads.
using System;

namespace Meldevia365.BLL.Objects
{
    public class PrincipalDto
    {
        public int PrincipalID { get; set; }
        public string DisplayName { get; set; }
        public Guid? GroupId { get; set; }
        public string LoginName { get; set; }
        public string Email { get; set; }
        public int Type { get; set; }
    }

    public static class PrincipalType
    {
        public const int User = 0;
        public const int Group = 1;
        public const int WizdomGroup = 2;
        public const int InternalUserOrGroup = 3;
    }
}
