/*
 * Records the array of person ids for one discount. PersonIds starts as an empty array rather than
 * null.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities;

[BsonIgnoreExtraElements]
public class MarketplaceAvailedDiscount
{
    [BsonId] public string ItemId { get; set; }
    public string DiscountId { get; set; }
    public string[] PersonIds { get; set; } = new string[] { };
}
