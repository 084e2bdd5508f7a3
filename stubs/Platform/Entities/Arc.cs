// Stand-in for the maker's entity library (DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc): written from the callers in src/.
using MongoDB.Bson.Serialization.Attributes;
using DalsalixBlocks.Entities.Series.Two.BaseEntity;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.UltimateCampaign;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Genesis.Framework.PDS.Entity;

namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;

public class ArcLead : EntityBase
{
    public string OrganizationId { get; set; }
    public string ProposedUserId { get; set; }
    public string CompanyId { get; set; }
    public string ExternalId { get; set; }
    public string Salutation { get; set; }
    public string FirstName { get; set; }
    public string MirrorFirstName { get; set; }
    public string LastName { get; set; }
    public string Sex { get; set; }
    public string Email { get; set; }
    public string Phone { get; set; }
    public DateTime? DateOfBirth { get; set; }
    public string MonthOfBirth { get; set; }
    public string MaritalStatus { get; set; }
    public string Designation { get; set; }
    public string JoinedForm { get; set; }
    public bool IsDoubleOptIn { get; set; }
    public bool IsCampaignSubscribed { get; set; }
    public bool KYCVerification { get; set; }
    public int ConnectionsBought { get; set; }
    public int TotalConnections { get; set; }
    public string Experiences { get; set; }
    public List<string> Skills { get; set; }
    public List<string> MatchingSkills { get; set; }
    public List<string> Languages { get; set; }
    public string[] LeadType { get; set; }
    public string[] MetaTags { get; set; }
    public string[] SharedOrganizationIds { get; set; }
    public List<BaseAddress> Addresses { get; set; }
    public List<BaseNationality> Nationality { get; set; }
    public List<BaseUrl> Urls { get; set; }
    public List<EmailDetail> Emails { get; set; } = new();
    public List<PhoneDetail> PhoneNumbers { get; set; }
    public List<Coversation> Coversations { get; set; }
    public List<LeadEventSummary> LeadEventSummaries { get; set; } = new();
}

public class ArcLeadAndTimeLine : EntityBase
{
    public string Email { get; set; }
}

public interface IArcLeadTimeLine
{
}

public class ArcLeadTimeLine : EntityBase, IArcLeadTimeLine
{
    public string LeadId { get; set; }
}

[BsonIgnoreExtraElements]
public class Coversation
{
    public DateTime DateTime { get; set; }
    public string From { get; set; }
    public List<string> To { get; set; }
    public List<string> Cc { get; set; }
    public List<string> Bcc { get; set; }
    public string Subject { get; set; }
    public string BodyHtml { get; set; }
    public string BodyText { get; set; }
}

[BsonIgnoreExtraElements]
public class LeadEventSummary
{
    public string ActionType { get; set; }
    public string CampaignId { get; set; }
    public DateTime FiredAt { get; set; }
    public string DataId { get; set; }
    public string Email { get; set; }
    public string EmailType { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string IpOpt { get; set; }
    public string ListId { get; set; }
    public string NewEmail { get; set; }
    public string OldEmail { get; set; }
    public string Reason { get; set; }
    public string TenantId { get; set; }
}

public class ArcCompany : EntityBase
{
    public string Name { get; set; }
    public string[] SubscribedFeatureId { get; set; }
    public List<EmailDetail> Emails { get; set; }
}

[BsonIgnoreExtraElements]
public class OrganizationList
{
    public string OrganizationId { get; set; }
    public string OrganizationName { get; set; }
    public string Role { get; set; }
    public bool IsDefaultOrganization { get; set; }
    public DateTime CreatedDate { get; set; }
}

public class MeetingDetail : EntityBase
{
    public string MeetingStatus { get; set; }
}

public class ABTestCampaign : EntityBase
{
    public string Name { get; set; }
    public string OrganizationId { get; set; }
    public string Status { get; set; }
    public string CampaignActionType { get; set; }
    public DateTime? ScheduleTime { get; set; }
    public string TestParameter { get; set; }
    public TestParameterDetails TestParameterDetails { get; set; }
    public WinningMetric WinningMetric { get; set; }
    public CampaignIds CampaignIds { get; set; }
    public bool IsCampaignTargetAll { get; set; }
    public string CampaignPublishGraphQLQuery { get; set; }
    public CampaignPublisherDetail CampaignPublisherDetailForTargetAll { get; set; }
    public CustomerGroupFilter[] Filters { get; set; }
    public string SegmentationType { get; set; }
    public string SegmentationExternalInfo { get; set; }
}

[BsonIgnoreExtraElements]
public class CampaignIds
{
    public string ACampaignId { get; set; }
    public string BCampaignId { get; set; }
    public string WinningCampaignId { get; set; }
}

[BsonIgnoreExtraElements]
public class WinningMetric
{
    public string Type { get; set; }
    public decimal? Value { get; set; }
}

[BsonIgnoreExtraElements]
public class TestParameterDetails
{
    public SubjectLines SubjectLines { get; set; }
    public FromNames FromNames { get; set; }
    public Contents Contents { get; set; }
}

[BsonIgnoreExtraElements]
public class SubjectLines
{
    public string BSubjectLine { get; set; }
}

[BsonIgnoreExtraElements]
public class FromNames
{
    public string AFromName { get; set; }
    public string BFromName { get; set; }
}

[BsonIgnoreExtraElements]
public class Contents
{
    public CampaignPublisherDetail AContent { get; set; }
    public CampaignPublisherDetail BContent { get; set; }
}

[BsonIgnoreExtraElements]
public class CampaignMediaDetails
{
    public string MediaId { get; set; }
    public string CampaignType { get; set; }
    public string Entity { get; set; }
    public string Filter { get; set; }
    public string Templet { get; set; }
    public string Subject { get; set; }
    public string CustomFromName { get; set; }
    public bool FooterRequired { get; set; }
}

[BsonIgnoreExtraElements]
public class SegmentationCriteriaString
{
    public string Type { get; set; }
    public string[] Value { get; set; }
}

[BsonIgnoreExtraElements]
public class SegmentationCriteriaDateTime
{
    public int Min { get; set; }
    public int Max { get; set; }
}

[BsonIgnoreExtraElements]
public class Between
{
    public int Min { get; set; }
    public int Max { get; set; }
}

public class CampaignSurveyForm : EntityBase
{
    public string Name { get; set; }
    public string OrganizationId { get; set; }
    public string Status { get; set; }
    public string JsonFormData { get; set; }
    public bool FeedbackCollectionStatus { get; set; }
    public bool ImmediateNotification { get; set; }
    public List<string> CampaignIds { get; set; }
    public List<OptionResponses> OptionResponses { get; set; }
}

[BsonIgnoreExtraElements]
public class OptionResponses
{
    public string Name { get; set; }
    public List<OptionResponseCount> OptionResponsesCount { get; set; }
}

[BsonIgnoreExtraElements]
public class OptionResponseCount
{
    public string Value { get; set; }
    public int Count { get; set; }
}

public class CampaignSurveyFormResponse : EntityBase
{
    public string OrganizationId { get; set; }
    public string CampaignId { get; set; }
    public string CampaignSurveyFormId { get; set; }
    public string LeadId { get; set; }
    public string JsonResponseData { get; set; }
}
