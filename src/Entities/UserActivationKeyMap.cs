/*
 * Maps a stored key, the BsonId ItemId, to one user id.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities;

[BsonIgnoreExtraElements]
public class UserActivationKeyMap
{
    [BsonId] public string ItemId { get; set; }
    public string UserId { get; set; }
}
