// Stand-in for the maker's entity library (DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcMarketplace): written from the callers in src/.
using MongoDB.Bson.Serialization.Attributes;
using DalsalixBlocks.Genesis.Framework.PDS.Entity;

namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcMarketplace;

public class MarketplaceConfiguration : EntityBase
{
    public string AppName { get; set; }
    public string SubTitle { get; set; }
    public string Description { get; set; }
    public string About { get; set; }
    public string Icon { get; set; }
    public string FeaturedImageLink { get; set; }
    public List<string> DetailImageLinks { get; set; }
    public string FeatureDetailsKey { get; set; }
    public string ConsumptionDetailsKey { get; set; }
    public string LicenseAppName { get; set; }
    public string LicenseFeatureId { get; set; }
    public string FeaturesDescription { get; set; }
    public List<string> ProductFeatures { get; set; }
    public bool IsRegionEnable { get; set; }
    public string FeatureType { get; set; }
    public string AppDetails { get; set; }
}

public class MarketplacePackageDetail : EntityBase
{
    public string Name { get; set; }
    public string AppName { get; set; }
    public string OrganizationId { get; set; }
    public string MarketplaceConfigurationId { get; set; }
    public string FeatureId { get; set; }
    public string MainFeatureId { get; set; }
    public string Region { get; set; }
    public string[] MetaTags { get; set; }
    public bool IsFree { get; set; }
    public List<ConsumptionDetail> ConsumptionDetails { get; set; }
}

[BsonIgnoreExtraElements]
public class ConsumptionDetail
{
    public string ItemId { get; set; }
    public string ConsumptionDetailsKey { get; set; }
    public int TimeInDays { get; set; }
    public string TimeInDaysKey { get; set; }
    public int Quantity { get; set; }
    public string QuantityDescriptionKey { get; set; }
    public double Price { get; set; }
    public double TaxInPercentage { get; set; }
    public List<FeatureDetail> FeatureDetails { get; set; }
}

[BsonIgnoreExtraElements]
public class FeatureDetail
{
    public string ItemId { get; set; }
    public string FeatureDetailKey { get; set; }
    public string Value { get; set; }
}

public class MarketplaceConsumptionDetail : EntityBase
{
    public string Name { get; set; }
    public string OrganizationId { get; set; }
    public string ArcIdentifier { get; set; }
    public string MarketplaceConfigurationId { get; set; }
    public string MarketplacePackageId { get; set; }
    public string MarketplacePackageConsumptionId { get; set; }
    public string MarketplaceConsumptionSummaryId { get; set; }
    public string PackageTenor { get; set; }
    public int Quantity { get; set; }
    public string QuantityDescriptionKey { get; set; }
    public double Price { get; set; }
    public double Tax { get; set; }
    public double TaxInPercentage { get; set; }
    public DateTime StartedOn { get; set; }
    public DateTime ExpiredOn { get; set; }
    public bool IsActive { get; set; }
    public bool IsRecurringAllowed { get; set; }
    public bool IsPaymentAuthorized { get; set; }
    public string InvoiceNumber { get; set; }
    public string PaymentDetailId { get; set; }
    public string PaymentMethod { get; set; }
    public string CardNumber { get; set; }
    public string TransactionId { get; set; }
    public List<FeatureDetail> FeatureDetails { get; set; }
}
