// Stand-in for the maker's entity library (DalsalixBlocks.Entities.Series.Two.PrimaryEntities.UltimateCampaign): written from the callers in src/.
using MongoDB.Bson.Serialization.Attributes;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Genesis.Framework.PDS.Entity;

namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.UltimateCampaign;

public class ArcCampaign : EntityBase
{
    public string Name { get; set; }
    public string Type { get; set; }
    public string CampaignActionType { get; set; }
    public string OrganizationId { get; set; }
    public string Status { get; set; }
    public string WorkflowInstance { get; set; }
    public string Priority { get; set; }
    public bool IsGraphQLQueryBySegmentWise { get; set; }
    public bool IsCampaignTargetAll { get; set; }
    public string CampaignPublishGraphQLQuery { get; set; }
    public CampaignPublisherDetail CampaignPublisherDetailForTargetAll { get; set; }
    public CustomerGroupFilter[] Filters { get; set; }
    public string SegmentationType { get; set; }
    public string SegmentationExternalInfo { get; set; }
    public List<CampaignMediaDetails> CampaignMediaDetails { get; set; }
    public ArcCampaignSchedule ScheduleCampaign { get; set; }
    public DateTime DatePublished { get; set; }
    public DateTime ScheduleTime { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public bool IsRecurringOrScheduled { get; set; }
    public string ScheduledorRecurringStatus { get; set; }
    public int TimesSent { get; set; }
    public string CronExpression { get; set; }
}

[BsonIgnoreExtraElements]
public class ArcCampaignSchedule
{
    public DateTime ScheduleDate { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public CampaignScheduleDate CronDate { get; set; }
    public CampaignScheduleTime CronTime { get; set; }
    public string CronExpression { get; set; }
}

[BsonIgnoreExtraElements]
public class CampaignScheduleDate
{
    public int Day { get; set; }
    public int Month { get; set; }
    public int Year { get; set; }
}

[BsonIgnoreExtraElements]
public class CampaignScheduleTime
{
    public int Hour { get; set; }
    public int Minute { get; set; }
    public string Meridian { get; set; }
    public string TimeZone { get; set; }
}

[BsonIgnoreExtraElements]
public class CampaignPublisherDetail
{
    public string ItemId { get; set; }
    public string TemplateId { get; set; }
}

[BsonIgnoreExtraElements]
public class CustomerGroupFilter
{
    public string ItemId { get; set; }
    public CampaignPublisherDetail CampaignPublisherDetail { get; set; }
    public string SegmentationGraphQLQuery { get; set; }
}
