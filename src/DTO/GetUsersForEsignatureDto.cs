/*
 * User projection for e-signature lookups: ItemId binds to the document key, extra stored fields
 * are skipped, and only identity, names and roles are kept.
 */
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;

namespace Dalsalix.Blocks.Business.Signature.Services.DTO
{
    [BsonIgnoreExtraElements]
    public class GetUsersForEsignatureDto
    {
        [BsonId]
        public string ItemId { get; set; }
        public string Email { get; set; }
        public string DisplayName { get; set; }
        public string[] Roles { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
