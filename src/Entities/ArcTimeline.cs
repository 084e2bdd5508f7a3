/*
 * Timeline event record that extends the framework EntityBase and implements IArcLeadTimeLine. On
 * top of the base it adds an entity id, the event's name, source, URL, title, description and
 * time, and organization ids.
 */
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities;

public class ArcTimeline : DalsalixBlocks.Genesis.Framework.PDS.Entity.EntityBase, IArcLeadTimeLine
{
    public string EntityId { get; set; }
    public string EventName { get; set; }
    public string EventSource { get; set; }
    public string EventUrl { get; set; }
    public string EventTitle { get; set; }
    public string EventDescription { get; set; }
    public DateTime EventTime { get; set; }
    public List<string> OrganizationIds { get; set; }
}
