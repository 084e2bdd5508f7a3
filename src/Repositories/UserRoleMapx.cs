/*
 * MongoDB document shape for a user-to-role mapping. ItemId is stored as the document _id, and
 * fields in stored documents with no matching property are skipped on read.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace Dalsalix.Blocks.Business.Signature.Services.Repositories
{
    [BsonIgnoreExtraElements]
    public class UserRoleMapx
    {
        [BsonId]
        public string ItemId { get; set; }
        public string[] Tags { get; set; }
        public string RoleName { get; set; }
        public string TenantId { get; set; }
        public string UserName { get; set; }
        public string UserId { get; set; }
        public string RoleId { get; set; }
    }
}
