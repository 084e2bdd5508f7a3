/*
 * One resource key for an app. Resources holds pairs of Value and Culture, alongside the key name,
 * mirror text, context, type and last modification date.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities.Marketplace;

public class UilmResourceKey
{
    [BsonId] public string ItemId { get; set; }
    public string AppId { get; set; }
    public string KeyName { get; set; }
    public List<Resource> Resources { get; set; }
    public string MirrorText { get; set; }
    public string Context { get; set; }
    public string Type { get; set; }
    public DateTime ModifiedDate { get; set; }
}

public class Resource
{
    public string Value { get; set; }
    public string Culture { get; set; }
}
