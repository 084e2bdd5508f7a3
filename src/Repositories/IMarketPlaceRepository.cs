/*
 * Defines the asynchronous data access for marketplace app configurations, their packages, the
 * consumption records of organizations, requests, payment details, transaction logs and the
 * organization, user and language lookups these need. Every member returns a Task, so each call
 * must be awaited. Most lookups are keyed by string ids, and many update, delete and insert
 * members report their outcome as a bool.
 */
using Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Entities.Marketplace;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcMarketplace;

namespace Dalsalix.Blocks.Business.Signature.Services.Repositories
{
    /// <summary>
    /// Marketplace apps (configurations), their packages, the organizations' consumption of them
    /// (plans), requests, payments and transaction logs.
    /// </summary>
    public interface IMarketPlaceRepository
    {
        // Configurations
        Task<MarketplaceConfiguration> GetMarketplaceConfiguration(string configId);
        /// <summary>
        /// Answers with a bool whether a configuration exists for configId, without returning it.
        /// </summary>
        Task<bool> IsMarketplaceConfigurationExist(string configId);
        /// <summary>
        /// One method serves both insert and update, with isUpdate choosing between them; the Task
        /// carries no result.
        /// </summary>
        Task SaveMarketplaceConfiguration(MarketplaceConfiguration config, bool isUpdate);
        Task<bool> DeleteMarketplaceConfiguration(string configId);
        /// <summary>
        /// GetAppName and GetMarketplaceAppNameById take the same configId and both return a
        /// string.
        /// </summary>
        Task<string> GetAppName(string configId);
        Task<string> GetMarketplaceAppNameById(string configId);
        /// <summary>
        /// The reverse lookup, from an app name to an id string.
        /// </summary>
        Task<string> GetMarketplaceAppIdByName(string appName);
        /// <summary>
        /// Takes a list of main feature ids and returns a map of string keys to bool values.
        /// </summary>
        Task<Dictionary<string, bool>> GetAppNameWithCheckSubfeature(List<string> mainFeatureIds);

        // Packages
        Task<MarketplacePackageDetail> GetMarketplacePackageDetail(string packageId);
        /// <summary>
        /// Overload that is keyed by configId, planName and billingPeriod instead of a single
        /// packageId.
        /// </summary>
        Task<MarketplacePackageDetail> GetMarketplacePackageDetail(string configId, string planName, string billingPeriod);
        Task<List<MarketplacePackageDetail>> GetMarketplacePackageDetails(string mainFeatureId, string name);
        /// <summary>
        /// Batch overload that takes a list of package ids instead of a feature id and a name.
        /// </summary>
        Task<List<MarketplacePackageDetail>> GetMarketplacePackageDetails(List<string> packageIds);
        /// <summary>
        /// Restricts the ids to one configuration and yields an IEnumerable rather than a List.
        /// </summary>
        Task<IEnumerable<MarketplacePackageDetail>> GetPackageDetails(string configId, IEnumerable<string> packageIds);
        /// <summary>
        /// Takes no arguments at all.
        /// </summary>
        Task<List<MarketplacePackageDetail>> GetFreePackageDetails();
        /// <summary>
        /// Follows the same isUpdate switch as SaveMarketplaceConfiguration.
        /// </summary>
        Task SaveMarketplacePackageDetail(MarketplacePackageDetail packageDetail, bool isUpdate);
        /// <summary>
        /// Inserts a whole list in one call and has no isUpdate switch.
        /// </summary>
        Task InsertPackageDetails(List<MarketplacePackageDetail> packageDetails);
        Task<bool> DeleteMarketplacePackageDetail(string packageId);
        /// <summary>
        /// Deletes by configuration id instead of by package id.
        /// </summary>
        Task<bool> DeleteMarketplacePackageDetailsByConfig(string configId);
        /// <summary>
        /// The input maps package ids to consumption ids, as its parameter name states, and the
        /// result is again a string-to-string map.
        /// </summary>
        Task<Dictionary<string, string>> GetAppNameWithCheckConsumption(Dictionary<string, string> packageIdsWithConsumptionIds);

        // Consumption (plans)
        Task<MarketplaceConsumptionDetail> GetMarketplaceConsumptionDetail(ConsumptionDetailParams consumptionDetailParams);
        Task<MarketplaceConsumptionDetail> GetMarketplaceConsumptionDetailById(string itemId);
        /// <summary>
        /// Batch form of the lookup by a single item id above.
        /// </summary>
        Task<List<MarketplaceConsumptionDetail>> GetMarketplaceConsumptionDetailsByIds(List<string> itemIds);
        Task<bool> InsertConsumptionDetails(List<MarketplaceConsumptionDetail> consumptionDetails);
        /// <summary>
        /// Acts on several plan ids at once, within one configuration and organization, and also
        /// takes a list of arc identifiers.
        /// </summary>
        Task<bool> UpdateOtherConsumptionDetails(List<string> planIds, string configId, List<string> arcIdentifiers, string organizationId);
        Task<RenewConsumptionDetailResponse> RenewConsumptionDetails(string itemId, string paymentDetailId);
        Task<bool> UpdateAutoRenewal(string itemId, bool isAutoRenewalActive);
        /// <summary>
        /// Identifies its target by three ids together: configuration, package and package
        /// consumption.
        /// </summary>
        Task<bool> DisableRecurringPayment(string configId, string packageId, string packageConsumptionId);
        Task<bool> DisableExpiredMarketplacePlan(string itemId);
        /// <summary>
        /// Three parameterless queries share the ExpiredMarketplacePlansReponse result type.
        /// </summary>
        Task<List<ExpiredMarketplacePlansReponse>> GetExpiredMarketplacePlans();
        Task<List<ExpiredMarketplacePlansReponse>> GetExpiredMarketplacePlansForReminder();
        Task<List<ExpiredMarketplacePlansReponse>> GetExpiredMarketplacePlansForRenewal();
        /// <summary>
        /// Together with the next member, maps organization ids to summary ids and back.
        /// </summary>
        Task<string> GetSummaryIdByOrgId(string organizationId);
        Task<string> GetOrgIdBySummaryId(string summaryId);

        // Requests, payments and logs
        Task<string> InsertMarketplaceRequest(string configId, string packageId, string packageConsumptionId);
        /// <summary>
        /// Takes the same three ids as InsertMarketplaceRequest.
        /// </summary>
        Task<bool> IsMarketplaceRequestExist(string configId, string packageId, string packageConsumptionId);
        /// <summary>
        /// Keyed by a payment initialize id, not by a payment detail id.
        /// </summary>
        Task<CustomPaymentDetail> GetPaymaentDetail(string paymentInitializeId);
        Task<string> InsertMarketPlaceTransactionLog(MarketPlaceTransactionLog transactionLog);

        // Organizations, users and languages
        Task<CompanyInfo> GetCompanyInfoByOrgId(string organizationId);
        Task<UserBasicInfo> GetUserInfo(string userId);
        Task<string> GetUserEmail(string userId);
        Task<List<AdminInfoResponse>> GetAdminList();
        Task<Dictionary<string, Dictionary<string, string>>> GetInvoiceLanguages();
    }
}
