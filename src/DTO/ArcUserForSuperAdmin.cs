/*
 * Minimal user record with email and user id, where ItemId maps to the document key and unknown
 * stored fields are ignored.
 */
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;

namespace Dalsalix.Blocks.Business.Signature.Services.DTO
{

    [BsonIgnoreExtraElements]
    public class ArcUserForSuperAdmin
    {
        [BsonId]
        public string ItemId { get; set; }
        public string Email { get; set; }
        public string UserId { get; set; }
    }
}
