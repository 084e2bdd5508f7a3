/*
 * Stored send record for an email address: the originating class and service names, the send time,
 * the organization and modifier details.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities;

[BsonIgnoreExtraElements]
public class UserDratatiaInsurance
{
    [BsonId] public string ItemId { get; set; }

    public string Email { get; set; }
    public string FromClassName { get; set; }
    public DateTime SendDateTime { get; set; }
    public string ServiceName { get; set; }
    /// <summary>
    /// Starts as an empty list, so entries can be appended without a null check.
    /// </summary>
    public List<string> ProcessTrackingInHandler { get; set; } = new();
    public string OrganizationId { get; set; }
    public string ModifiedById { get; set; }
    public string ModifiedByEmail { get; set; }
}
