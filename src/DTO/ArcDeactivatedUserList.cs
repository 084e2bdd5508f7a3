/*
 * Flat record for a deactivated user, carrying the user's names, email, display name, role list
 * and both an item id and a user id.
 */
using MongoDB.Bson.Serialization.Attributes;
using DalsalixBlocks.Genesis.Framework.PDS.Entity;

namespace Dalsalix.Blocks.Business.Signature.Services.DTO
{
    public class ArcDeactivatedUserList
    {
        public string ItemId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string DisplayName { get; set; }
        public string[] Roles { get; set; }
        public string UserId { get; set; }
    }
}
