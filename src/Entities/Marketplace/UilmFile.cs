/*
 * Stored text content for one tenant, module and language, keyed by ItemId.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities.Marketplace;

public class UilmFile
{
    [BsonId] public string ItemId { get; set; }
    public string TenantId { get; set; }
    public string ModuleName { get; set; }
    public string Language { get; set; }
    public string Content { get; set; }
}
