// Stand-in for the maker's entity library (DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Torvera): written from the callers in src/.
using MongoDB.Bson.Serialization.Attributes;
using DalsalixBlocks.Entities.Series.Two.BaseEntity;
using DalsalixBlocks.Entities.Series.Two.BaseEntity.Extended;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Genesis.Framework.PDS.Entity;

namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Torvera;

public class TorveraLead : EntityBase
{
    public string OrganizationId { get; set; }
    public string ProposedUserId { get; set; }
    public string CompanyId { get; set; }
    public string Title { get; set; }
    public string Salutation { get; set; }
    public string FirstName { get; set; }
    public string DisplayName { get; set; }
    public string MirrorFirstName { get; set; }
    public string LastName { get; set; }
    public string Sex { get; set; }
    public string Email { get; set; }
    public string Phone { get; set; }
    public DateTime DateOfBirth { get; set; }
    public string MonthOfBirth { get; set; }
    public string MaritalStatus { get; set; }
    public DateTime MarriedSince { get; set; }
    public string JoinedForm { get; set; }
    public string Shop { get; set; }
    public int StoreId { get; set; }
    public int WebsiteId { get; set; }
    public string BillingLocation { get; set; }
    public string ShippingLocation { get; set; }
    public string OrderFrequency { get; set; }
    public bool IsCampaignSubscribed { get; set; }
    public bool IsDoubleOptIn { get; set; }
    public bool IsSelfUnsubscibed { get; set; }
    public bool IsGuest { get; set; }
    public bool IsMarkedToDelete { get; set; }
    public DateTime UnSubscriptionDate { get; set; }
    public string[] LeadType { get; set; }
    public string[] MetaTags { get; set; }
    public string[] PreferredChoclateType { get; set; }
    public List<BaseAddress> Addresses { get; set; }
    public List<EmailDetail> Emails { get; set; }
    public List<PhoneDetail> PhoneNumbers { get; set; }
    public List<BaseNationality> Nationality { get; set; }
    public List<BaseFamilyMember> FamilyMembers { get; set; }
    public List<Education> Educations { get; set; }
    public List<Employment> Employments { get; set; }
    public List<Identification> Identifications { get; set; }
    public List<OtherDocument> OtherDocuments { get; set; }
    public List<Coversation> Coversations { get; set; }
    public List<LeadEventSummary> LeadEventSummaries { get; set; }
    public List<TorveraEvent> Events { get; set; }
}

[BsonIgnoreExtraElements]
public class TorveraEvent
{
    public string ItemId { get; set; }
    public string Name { get; set; }
    public bool IsPublicEvent { get; set; }
    public DateTime DateOfBooking { get; set; }
    public DateTime TimeOfBooking { get; set; }
    public DateTime CreateDate { get; set; }
    public int TotalAttendees { get; set; }
    public string Location { get; set; }
    public string OrderId { get; set; }
}

public class TorveraOrder : EntityBase
{
    public int ExternalId { get; set; }
    public string CustomerId { get; set; }
    public string Currency { get; set; }
    public double TotalValue { get; set; }
}

public class TorveraItem : EntityBase
{
    public int ExternalId { get; set; }
    public string OrderId { get; set; }
    public string CustomerId { get; set; }
    public int ProductId { get; set; }
    public string Name { get; set; }
    public int QuantityOrdered { get; set; }
    public double Price { get; set; }
    public double DiscountAmount { get; set; }
}
