/*
 * Tracks one person's progress through a discount. States lists state names, and
 * StateActivationTimes gives each state a RemindAt with an activation date and a sent flag.
 * CurrentState holds one state name, and InitialMailSent is a separate flag.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities.Marketplace;

[BsonIgnoreExtraElements]
public class DiscountJourneyData
{
    [BsonId] public string ItemId { get; set; }
    public string PersonId { get; set; }
    public string DiscountId { get; set; }
    public List<string> States { get; set; }
    public List<RemindAt> StateActivationTimes { get; set; }
    public string CurrentState { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool InitialMailSent { get; set; }
}

public class RemindAt
{
    public string State { get; set; }
    public DateTime ActivationDate { get; set; }
    public bool Sent { get; set; }
}
