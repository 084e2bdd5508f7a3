/*
 * Settings document with a flag for permanent user deletion and a waiting time in minutes that is
 * null when absent.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities;

[BsonIgnoreExtraElements]
public class MicroservicesConfig
{
    [BsonId] public string ItemId { get; set; }
    public bool IsAllowedToDeleteUserPermanently { get; set; }
    public int? DeletionWaitingTimeInMins { get; set; }
}
