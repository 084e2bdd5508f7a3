/*
 * Discount definition that stores both a percentage and an amount, with the UseAmount flag kept
 * beside them. RemindAtDays is an int array, and ValidFrom and ValidUntil bound the validity
 * period.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities;

[BsonIgnoreExtraElements]
public class MarketplaceDiscount
{
    [BsonId] public string ItemId { get; set; }
    public string Identifier { get; set; }
    public bool Enabled { get; set; }
    public string OrganizationId { get; set; }
    public double DiscountPercentage { get; set; }
    public double DiscountAmount { get; set; }
    public bool UseAmount { get; set; }
    public int[] RemindAtDays { get; set; }
    public DateTime ValidFrom { get; set; }
    public DateTime ValidUntil { get; set; }
}
