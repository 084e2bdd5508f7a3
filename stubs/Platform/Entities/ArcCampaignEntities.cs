// Stand-in for the maker's entity library (Dalsalix.Arc.Entities.ArcCampaign): written from the callers in src/.
using DalsalixBlocks.Genesis.Framework.PDS.Entity;

namespace Dalsalix.Arc.Entities.ArcCampaign;

public class ArcCampaignConfig : EntityBase
{
    public string OrganizationId { get; set; }
    public Dictionary<string, string> PlaceHolders { get; set; }
}

public class ArcCampaignCustomEvent : EntityBase
{
    public string OrganizationId { get; set; }
    public string CampaignId { get; set; }
    public string MediaId { get; set; }
    public string EventType { get; set; }
    public string EventSource { get; set; }
}

public class ArcCampaignDomainPerformance : EntityBase
{
    public string OrganizationId { get; set; }
    public string CampaignId { get; set; }
    public string EventType { get; set; }
    public int Count { get; set; }
}

public class ArcCampaignLatestEventLog : EntityBase
{
    public string CampaignId { get; set; }
}

public class ArcCampaignLog : EntityBase
{
    public string OrganizationId { get; set; }
    public string CampaignId { get; set; }
    public string EventType { get; set; }
}
