/*
 * Shared base for stored entities: an abstract ItemId mapped to _id, plus creator and creation
 * time, which each subclass overrides.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace Dalsalix.Blocks.Business.Signature.Services.DataContext.Entities;

[BsonIgnoreExtraElements(Inherited = true)]
public abstract class ESignatureEntityBase
{
    [BsonId]
    public abstract string ItemId { get; set; }
    public abstract string CreatedBy { get; set; }
    public abstract DateTime CreateDate { get; set; }
}
