/*
 * Stored notification document keyed by ItemId through BsonId. It ties a user and an organization
 * to an event payload, a creation time and a read flag.
 */
using MongoDB.Bson.Serialization.Attributes;
using Dalsalix.Blocks.Business.Signature.Services.DTO;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities;

public class ArcNotification
{
    [BsonId] public string ItemId { get; set; }
    public string UserId { get; set; }
    public NotificationEventPayload Payload { get; set; }
    public DateTime CreatedTime { get; set; }
    public bool MarkAsRead { get; set; }
    public string OrganizationId { get; set; }
}
