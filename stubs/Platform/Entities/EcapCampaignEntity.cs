// Stand-in for the maker's entity library (Dalsalix.Ecap.Campaign.Service.Entity): written from the callers in src/.
using MongoDB.Bson.Serialization.Attributes;
using DalsalixBlocks.Genesis.Framework.PDS.Entity;

namespace Dalsalix.Ecap.Campaign.Service.Entity;

[BsonIgnoreExtraElements]
public class AnalyticsDetails
{
    public int EmailSent { get; set; }
    public int UnSubscriber { get; set; }
    public int BounceHard { get; set; }
    public int BounceSoft { get; set; }
    public double ClickRate { get; set; }
    public int ClickTotal { get; set; }
    public int ClickUnique { get; set; }
    public int ClickUniqueSubscriber { get; set; }
    public int ForwardCount { get; set; }
    public double OpenRate { get; set; }
    public int OpenTotal { get; set; }
    public int OpenUnique { get; set; }
    public string ReportingTime { get; set; }
    public int SyntaxErrors { get; set; }
}

[BsonIgnoreExtraElements]
public class AnalyticsSummary
{
    public int EmailSent { get; set; }
    public int UnSubscriber { get; set; }
    public int BounceHard { get; set; }
    public int BounceSoft { get; set; }
    public double ClickRate { get; set; }
    public int ClickTotal { get; set; }
    public int ClickUnique { get; set; }
    public int ClickUniqueSubscriber { get; set; }
    public int ForwardCount { get; set; }
    public int ForwardOpen { get; set; }
    public double OpenRate { get; set; }
    public int OpenTotal { get; set; }
    public int OpenUnique { get; set; }
    public string ReportingTime { get; set; }
    public int SyntaxErrors { get; set; }
}

public class ArcCampaignAnalytics : EntityBase
{
    public string CampaignId { get; set; }
    public string OrganizationId { get; set; }
    public AnalyticsSummary AnalyticsSummary { get; set; }
}

[BsonIgnoreExtraElements]
public class CampaignAnalyticsDomainWise
{
}

[BsonIgnoreExtraElements]
public class CampaignAnalyticsLocationWise
{
}

[BsonIgnoreExtraElements]
public class CampaignAnalyticsLeadWise
{
    public List<OpenerEmail> OpenerEmails { get; set; }
}

[BsonIgnoreExtraElements]
public class OpenerEmail
{
    public string Email { get; set; }
    public List<string> OpenedTime { get; set; }
}

[BsonIgnoreExtraElements]
public class LeadEvent
{
    public string ActionType { get; set; }
    public string CampaignId { get; set; }
    public string DataId { get; set; }
    public string Email { get; set; }
    public string EmailType { get; set; }
    public string FiredAt { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string IpOpt { get; set; }
    public string ListId { get; set; }
    public string NewEmail { get; set; }
    public string OldEmail { get; set; }
    public string Reason { get; set; }
    public string TenantId { get; set; }
}
