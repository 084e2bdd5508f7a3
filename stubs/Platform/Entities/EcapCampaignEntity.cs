// Stand-in for the maker's entity library (Dalsalix.Ecap.Campaign.Service.Entity): written from the callers in src/.
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.Options;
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
    public int ForwardOpen { get; set; }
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
    public CampaignAnalyticsDomainWise AnalyticsDomainWise { get; set; }
    public CampaignAnalyticsLocationWise AnalyticsLocationWise { get; set; }
}

[BsonIgnoreExtraElements]
public class CampaignAnalyticsDomainWise
{
    /// <summary>The campaign's figures by recipient e-mail domain.</summary>
    [BsonDictionaryOptions(DictionaryRepresentation.ArrayOfDocuments)]
    public Dictionary<string, AnalyticsDetails> Domains { get; set; }
}

[BsonIgnoreExtraElements]
public class CampaignAnalyticsLocationWise
{
    /// <summary>The campaign's figures by recipient location.</summary>
    [BsonDictionaryOptions(DictionaryRepresentation.ArrayOfDocuments)]
    public Dictionary<string, AnalyticsDetails> Locations { get; set; }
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
