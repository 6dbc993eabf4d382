/*
 * Plain data holder for a principal's id, type, names, email and optional group id, filled
 * directly or copied from a PrincipalDto.
 */
using System;
using Meldevia365.BLL.Objects;

namespace GovernMetadata.Model.Model
{
    public class Principal
    {
        public Int32 PrincipalID { get; set; }
        public int Type { get; set; }
        public String DisplayName { get; set; }
        public Guid? GroupId { get; set; }
        public String LoginName { get; set; }
        public String Email { get; set; }
        public Principal()
        {

        }
        public Principal(Int32 principalID, String loginName, String displayName, String email, Guid? groupId, int type)
        {
            PrincipalID = principalID;
            DisplayName = displayName;
            GroupId = groupId;
            LoginName = loginName;
            Email = email;
            Type = type;
        }

        /// <summary>
        /// A null DTO leaves every property at its default: PrincipalID and Type are 0, and the
        /// strings and GroupId are null.
        /// </summary>
        public Principal(PrincipalDto principalDto)
        {
            if (principalDto != null)
            {
                this.PrincipalID = principalDto.PrincipalID;
                this.DisplayName = principalDto.DisplayName;
                this.GroupId = principalDto.GroupId;
                this.LoginName = principalDto.LoginName;
                this.Email = principalDto.Email;
                // The DTO's Type is stored as its int value.
                this.Type = (int)principalDto.Type;
            }

        }
    }
}
