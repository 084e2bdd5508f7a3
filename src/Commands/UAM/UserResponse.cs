/*
 * Holds two shapes used with user groups. The first is a flat copy of a member's user fields, used
 * for listing. The second is an update request that renames a group, grants or revokes user
 * access, and adds or removes members by email.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands.UAM
{
    /// <summary>
    /// A group member as listed in group details: the fields copied from the member's user.
    /// </summary>
    public class UserResponse
    {
        public string ItemId { get; set; }
        /// <summary>
        /// DateTime fields default to DateTime.MinValue when no value is set.
        /// </summary>
        public DateTime CreateDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime LastUpdateDate { get; set; }
        public string LastUpdatedBy { get; set; }
        public string Language { get; set; }
        public string UserName { get; set; }
        public string DisplayName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public bool EmailVarified { get; set; }
        public string PhoneNumber { get; set; }
        public string CountryCode { get; set; }
        public string Platform { get; set; }
        public string ProfileImageUrl { get; set; }
        public string[] Roles { get; set; }
        public string[] Tags { get; set; }
        public bool Active { get; set; }
        public bool TwoFactorEnabled { get; set; }
        public bool IsSystemBlocked { get; set; }
        public DateTime LastLogInTime { get; set; }
        public int LogInCount { get; set; }
    }

    public class UpdateUserGroupCommand
    {
        public string ItemId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The access lists start empty, so they are never null unless a caller sets them to null;
        /// the email lists have no initializer and are null when omitted.
        /// </summary>
        public List<string> ShareAcessToUsers { get; set; } = new List<string>();
        public List<string> RevokeAccessFromUsers { get; set; } = new List<string>();
        public List<string> EmailsToAdd { get; set; }
        public List<string> EmailsToRemove { get; set; }
    }
}
