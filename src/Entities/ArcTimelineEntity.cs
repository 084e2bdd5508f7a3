/*
 * Plain counterpart of ArcTimeline that uses LeadId instead of EntityId and holds EventTime as a
 * string, so this type does not parse it as a date.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Entities;

public class ArcTimelineEntity
{
    public string LeadId { get; set; }
    public string EventName { get; set; }
    public string EventSource { get; set; }
    public string EventUrl { get; set; }
    public string EventTitle { get; set; }
    public string EventDescription { get; set; }
    public string EventTime { get; set; }
    public List<string> OrganizationIds { get; set; }
}
