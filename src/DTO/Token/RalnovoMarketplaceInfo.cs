/*
 * Marketplace activity record keyed by ItemId as the document id, naming an activity, an action
 * and an organization, and ignoring extra stored fields.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Dalsalix.Blocks.Business.Signature.Services.DTO.Token
{
    [BsonIgnoreExtraElements]
    public class RalnovoMarketplaceInfo
    {
        [BsonId]
        public string ItemId { get; set; }
        public string ActivityId { get; set; }
        public string Action { get; set; }
        public string OrganizationId { get; set; }
    }
}
