// Stand-in for the maker's entity library (Dalsalix.Ecap.Campaign.Service.Entity.Commands): written from the callers in src/.
using Dalsalix.Ecap.Campaign.Service.Entity;

namespace Dalsalix.Ecap.Campaign.Service.Entity.Commands;

public class LeadUpdateCommand
{
    public string LeadId { get; set; }
    public LeadEvent LeadEvent { get; set; }
}

public class CampaignUpdateCommand
{
    public string CampaignId { get; set; }
    public AnalyticsDetails AnalyticsDetails { get; set; }
}

public class CampaignLeadUpdateCommand
{
    public string CampaignId { get; set; }
    public CampaignAnalyticsLeadWise CampaignAnalyticsLeadWise { get; set; }
}

public class CampaignDomainUpdateCommand
{
    public string CampaignId { get; set; }
    public CampaignAnalyticsDomainWise CampaignAnalyticsDomainWise { get; set; }
}

public class CampaignLocationUpdateCommand
{
    public string CampaignId { get; set; }
    public CampaignAnalyticsLocationWise CampaignAnalyticsLocationWise { get; set; }
}
