/*
 * Reads and writes marketplace data in the tenant's MongoDB database: app configurations, their
 * packages, the organizations' consumption plans, package requests, payments, transaction logs,
 * and the company, person and language data used around them. Each method opens the tenant data
 * context itself and returns driver results, mostly shaped as null, bool or id. Plans are scoped
 * to an organization taken from the security context, unless a caller passes one in. The plan
 * lifecycle is spread across its methods: new plans are inserted, other active plans of the same
 * app and features are ended, plans are renewed, and three expiry queries pick plans by IsActive,
 * IsRecurringAllowed and ExpiredOn.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Entities.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Utilities.Marketplace;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcMarketplace;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.DataContext
{
    /// <summary>
    /// Marketplace data of the current tenant, written from what the marketplace handlers, services
    /// and validators read. Collection names follow the entity type name plus "s".
    /// </summary>
    public class MarketPlaceRepository : IMarketPlaceRepository
    {
        /// <summary>
        /// Requests and consumption summaries are handled as raw BsonDocument with field names
        /// written out, so their collection names are fixed strings and are not derived from a
        /// type.
        /// </summary>
        private const string MarketplaceRequests = "MarketplaceRequests";
        private const string MarketplaceConsumptionSummaries = "MarketplaceConsumptionSummarys";
        /// <summary>
        /// No data context is kept in a field; every method asks this provider for the tenant
        /// context again.
        /// </summary>
        private readonly IBlocksMongoDbDataContextProvider _blocksMongoDbDataContextProvider;
        private readonly ISecurityContextProvider _securityContextProvider;

        public MarketPlaceRepository(IBlocksMongoDbDataContextProvider blocksMongoDbDataContextProvider, ISecurityContextProvider securityContextProvider)
        {
            _blocksMongoDbDataContextProvider = blocksMongoDbDataContextProvider;
            _securityContextProvider = securityContextProvider;
        }

        /// <summary>
        /// Each access asks the security context provider again, so it reflects whatever context
        /// the provider returns at that moment.
        /// </summary>
        private string OrganizationId => _securityContextProvider.GetSecurityContext().OrganizationId;

        #region Configurations

        /// <summary>
        /// Returns null when no configuration has the id; GetAppName and GetMarketplaceAppNameById
        /// rely on that null.
        /// </summary>
        public Task<MarketplaceConfiguration> GetMarketplaceConfiguration(string configId)
        {
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketplaceConfiguration>(nameof(MarketplaceConfiguration) + "s")
                .Find(x => x.ItemId == configId).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Only checks existence; the configuration document is not returned.
        /// </summary>
        public Task<bool> IsMarketplaceConfigurationExist(string configId)
        {
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketplaceConfiguration>(nameof(MarketplaceConfiguration) + "s")
                .Find(x => x.ItemId == configId).AnyAsync();
        }

        /// <summary>
        /// With isUpdate, the stored configuration whose ItemId matches is replaced whole, and
        /// nothing is written when none matches, because no upsert is requested. Otherwise the
        /// configuration is inserted as a new document.
        /// </summary>
        public Task SaveMarketplaceConfiguration(MarketplaceConfiguration config, bool isUpdate)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketplaceConfiguration>(nameof(MarketplaceConfiguration) + "s");
            if (isUpdate)
            {
                return collection.ReplaceOneAsync(x => x.ItemId == config.ItemId, config);
            }
            return collection.InsertOneAsync(config);
        }

        /// <summary>
        /// True only when a document was actually removed, so an unknown id gives false.
        /// </summary>
        public async Task<bool> DeleteMarketplaceConfiguration(string configId)
        {
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketplaceConfiguration>(nameof(MarketplaceConfiguration) + "s")
                .DeleteOneAsync(x => x.ItemId == configId)).DeletedCount > 0;
        }

        /// <summary>
        /// Null when the configuration is missing or has no AppName.
        /// </summary>
        public async Task<string> GetAppName(string configId)
        {
            return (await GetMarketplaceConfiguration(configId))?.AppName;
        }

        /// <summary>
        /// Gives the same result as GetAppName for the same id.
        /// </summary>
        public Task<string> GetMarketplaceAppNameById(string configId)
        {
            return GetAppName(configId);
        }

        /// <summary>
        /// Exact, case-sensitive match on AppName. With several configurations of that name the
        /// first one found wins, and null comes back when there is none.
        /// </summary>
        public async Task<string> GetMarketplaceAppIdByName(string appName)
        {
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketplaceConfiguration>(nameof(MarketplaceConfiguration) + "s")
                .Find(x => x.AppName == appName).FirstOrDefaultAsync())?.ItemId;
        }

        /// <summary>
        /// For each main feature: true when it is itself the licensed feature of a marketplace app,
        /// so it is turned on along with the package's features.
        /// </summary>
        public async Task<Dictionary<string, bool>> GetAppNameWithCheckSubfeature(List<string> mainFeatureIds)
        {
            // One query fetches every configuration whose licensed feature is among the ids. For
            // example, ids [A, B, A] with only A licensed by an app give [A].
            var appFeatureIds = (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketplaceConfiguration>(nameof(MarketplaceConfiguration) + "s")
                .Find(x => mainFeatureIds.Contains(x.LicenseFeatureId)).ToListAsync()).Select(x => x.LicenseFeatureId).ToList();
            // Distinct stops the repeated A from making ToDictionary throw on a duplicate key, so
            // the result for [A, B, A] is {A: true, B: false}.
            return mainFeatureIds.Distinct().ToDictionary(x => x, x => appFeatureIds.Contains(x));
        }

        #endregion

        #region Packages

        /// <summary>
        /// Returns null when no package has the id.
        /// </summary>
        public Task<MarketplacePackageDetail> GetMarketplacePackageDetail(string packageId)
        {
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketplacePackageDetail>(nameof(MarketplacePackageDetail) + "s")
                .Find(x => x.ItemId == packageId).FirstOrDefaultAsync();
        }

        /// <summary>
        /// The package of the app with the plan's name that offers the billing period.
        /// </summary>
        public Task<MarketplacePackageDetail> GetMarketplacePackageDetail(string configId, string planName, string billingPeriod)
        {
            // The billing period is matched against the ConsumptionDetailsKey of any of the
            // package's consumption details. The match is exact, and the first matching package is
            // returned with no ordering applied.
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketplacePackageDetail>(nameof(MarketplacePackageDetail) + "s")
                .Find(x => x.MarketplaceConfigurationId == configId && x.Name == planName
                && x.ConsumptionDetails.Any(c => c.ConsumptionDetailsKey == billingPeriod)).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Both the main feature id and the plan name must match exactly. An empty list means no
        /// package matches.
        /// </summary>
        public Task<List<MarketplacePackageDetail>> GetMarketplacePackageDetails(string mainFeatureId, string name)
        {
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketplacePackageDetail>(nameof(MarketplacePackageDetail) + "s")
                .Find(x => x.MainFeatureId == mainFeatureId && x.Name == name).ToListAsync();
        }

        /// <summary>
        /// Ids with no stored package are skipped, and the list follows the database's order, not
        /// the order of packageIds.
        /// </summary>
        public Task<List<MarketplacePackageDetail>> GetMarketplacePackageDetails(List<string> packageIds)
        {
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketplacePackageDetail>(nameof(MarketplacePackageDetail) + "s")
                .Find(x => packageIds.Contains(x.ItemId)).ToListAsync();
        }

        public async Task<IEnumerable<MarketplacePackageDetail>> GetPackageDetails(string configId, IEnumerable<string> packageIds)
        {
            // The ids are enumerated once into a list before the filter is built. The filter also
            // requires the configuration id, so ids of other apps' packages are dropped.
            var ids = packageIds.ToList();
            return await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketplacePackageDetail>(nameof(MarketplacePackageDetail) + "s")
                .Find(x => x.MarketplaceConfigurationId == configId && ids.Contains(x.ItemId)).ToListAsync();
        }

        /// <summary>
        /// The packages named "Free Trial" (in any letter case).
        /// </summary>
        public async Task<List<MarketplacePackageDetail>> GetFreePackageDetails()
        {
            // The whole package collection is loaded, and names are compared in memory after
            // lower-casing; packages with a null name never match.
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketplacePackageDetail>(nameof(MarketplacePackageDetail) + "s")
                .Find(_ => true).ToListAsync())
                .Where(x => x.Name?.ToLower() == MarketplaceConstants.FreeTrialInLowerCase).ToList();
        }

        /// <summary>
        /// Follows the same replace-or-insert rule as SaveMarketplaceConfiguration: replace by
        /// ItemId with no upsert when isUpdate, insert otherwise.
        /// </summary>
        public Task SaveMarketplacePackageDetail(MarketplacePackageDetail packageDetail, bool isUpdate)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketplacePackageDetail>(nameof(MarketplacePackageDetail) + "s");
            if (isUpdate)
            {
                return collection.ReplaceOneAsync(x => x.ItemId == packageDetail.ItemId, packageDetail);
            }
            return collection.InsertOneAsync(packageDetail);
        }

        /// <summary>
        /// All packages go to the database in a single insert call.
        /// </summary>
        public Task InsertPackageDetails(List<MarketplacePackageDetail> packageDetails)
        {
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketplacePackageDetail>(nameof(MarketplacePackageDetail) + "s")
                .InsertManyAsync(packageDetails);
        }

        /// <summary>
        /// True only when a package was removed.
        /// </summary>
        public async Task<bool> DeleteMarketplacePackageDetail(string packageId)
        {
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketplacePackageDetail>(nameof(MarketplacePackageDetail) + "s")
                .DeleteOneAsync(x => x.ItemId == packageId)).DeletedCount > 0;
        }

        /// <summary>
        /// Reports acknowledgement, not a count, so it is true even when the configuration had no
        /// packages.
        /// </summary>
        public async Task<bool> DeleteMarketplacePackageDetailsByConfig(string configId)
        {
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketplacePackageDetail>(nameof(MarketplacePackageDetail) + "s")
                .DeleteManyAsync(x => x.MarketplaceConfigurationId == configId)).IsAcknowledged;
        }

        /// <summary>
        /// Maps each consumption id to the app name of its package.
        /// </summary>
        public async Task<Dictionary<string, string>> GetAppNameWithCheckConsumption(Dictionary<string, string> packageIdsWithConsumptionIds)
        {
            // Looks up all the map's package ids in one query.
            var packages = await GetMarketplacePackageDetails(packageIdsWithConsumptionIds.Keys.ToList());
            // Pairs whose package is not stored are dropped, and the result is keyed by
            // consumption id. For example, {P1: C1, P2: C2} with only P1 stored gives {C1: app
            // name of P1}. Two packages sharing one consumption id would make ToDictionary throw
            // on the duplicate key.
            return packageIdsWithConsumptionIds.Where(x => packages.Any(p => p.ItemId == x.Key))
                .ToDictionary(x => x.Value, x => packages.First(p => p.ItemId == x.Key).AppName);
        }

        #endregion

        #region Consumption (plans)

        /// <summary>
        /// The active plan of the caller's organization for the app and package (and package
        /// consumption, when given).
        /// </summary>
        public Task<MarketplaceConsumptionDetail> GetMarketplaceConsumptionDetail(ConsumptionDetailParams consumptionDetailParams)
        {
            // The organization is read once into a local before the filter is built.
            var organizationId = OrganizationId;
            var builder = Builders<MarketplaceConsumptionDetail>.Filter;
            var filter = builder.Where(x => x.OrganizationId == organizationId && x.IsActive
                && x.MarketplaceConfigurationId == consumptionDetailParams.MarketplaceConfigId && x.MarketplacePackageId == consumptionDetailParams.PackageId);
            // A blank or whitespace PackageConsumptionId leaves the filter unnarrowed, so any
            // active consumption of the package matches. The first match is returned with no sort.
            if (!string.IsNullOrWhiteSpace(consumptionDetailParams.PackageConsumptionId))
                filter &= builder.Eq(x => x.MarketplacePackageConsumptionId, consumptionDetailParams.PackageConsumptionId);
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketplaceConsumptionDetail>(nameof(MarketplaceConsumptionDetail) + "s")
                .Find(filter).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Returns null when no plan has the id. RenewConsumptionDetails reads the plan through
        /// this method.
        /// </summary>
        public Task<MarketplaceConsumptionDetail> GetMarketplaceConsumptionDetailById(string itemId)
        {
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketplaceConsumptionDetail>(nameof(MarketplaceConsumptionDetail) + "s")
                .Find(x => x.ItemId == itemId).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Ids with no stored plan are skipped.
        /// </summary>
        public Task<List<MarketplaceConsumptionDetail>> GetMarketplaceConsumptionDetailsByIds(List<string> itemIds)
        {
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketplaceConsumptionDetail>(nameof(MarketplaceConsumptionDetail) + "s")
                .Find(x => itemIds.Contains(x.ItemId)).ToListAsync();
        }

        /// <summary>
        /// Returns true whenever the insert call completes; a failed insert surfaces as an
        /// exception, not false.
        /// </summary>
        public async Task<bool> InsertConsumptionDetails(List<MarketplaceConsumptionDetail> consumptionDetails)
        {
            await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketplaceConsumptionDetail>(nameof(MarketplaceConsumptionDetail) + "s")
                .InsertManyAsync(consumptionDetails);
            return true;
        }

        /// <summary>
        /// Ends the organization's other active plans of the same app and features, so that the new
        /// plans are the only active ones. Without an organization id the caller's is used.
        /// </summary>
        public async Task<bool> UpdateOtherConsumptionDetails(List<string> planIds, string configId, List<string> arcIdentifiers, string organizationId)
        {
            // Only a null organization id falls back to the caller's; an empty string is kept and
            // matches plans stored with an empty organization id.
            organizationId ??= OrganizationId;
            // A plan is ended only when all of these hold: it is in the organization, it belongs
            // to the app, its ArcIdentifier is in the list, it is active, and its id is not among
            // planIds. The plans just created therefore stay active.
            var result = await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketplaceConsumptionDetail>(nameof(MarketplaceConsumptionDetail) + "s")
                .UpdateManyAsync(
                x => x.OrganizationId == organizationId && x.MarketplaceConfigurationId == configId && arcIdentifiers.Contains(x.ArcIdentifier) && !planIds.Contains(x.ItemId) && x.IsActive,
                Builders<MarketplaceConsumptionDetail>.Update.Set(x => x.IsActive, false));
            // Acknowledgement is reported, so the result is true even when no other plan was
            // active.
            return result.IsAcknowledged;
        }

        /// <summary>
        /// Extends the plan by one period (a year for "Yearly", otherwise a month) from its expiry,
        /// or from now when it has already expired, and records the payment.
        /// </summary>
        public async Task<RenewConsumptionDetailResponse> RenewConsumptionDetails(string itemId, string paymentDetailId)
        {
            // The plan is read first because the new dates depend on its current expiry.
            var detail = await GetMarketplaceConsumptionDetailById(itemId);
            // An unknown id writes nothing and returns a response with default values.
            if (detail == null) return new RenewConsumptionDetailResponse();
            // Renewal continues from the later of the expiry and now. A monthly plan that still
            // has ten days left runs one month past its old expiry, and one that expired ten days
            // ago runs one month from now.
            var from = detail.ExpiredOn > DateTime.UtcNow ? detail.ExpiredOn : DateTime.UtcNow;
            detail.StartedOn = from;
            // Only the exact, case-sensitive tenor "Yearly" adds a year; any other value adds a
            // month. AddMonths keeps the day of the month, or falls back to the last day of a
            // shorter month.
            detail.ExpiredOn = detail.PackageTenor == "Yearly" ? from.AddYears(1) : from.AddMonths(1);
            detail.PaymentDetailId = paymentDetailId;
            detail.IsActive = true;
            // The whole document is replaced with the modified copy, so fields changed in the
            // store since the read are overwritten.
            var result = await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketplaceConsumptionDetail>(nameof(MarketplaceConsumptionDetail) + "s")
                .ReplaceOneAsync(x => x.ItemId == itemId, detail);
            // IsExecuted reports whether the stored plan changed, while the response carries the
            // renewed plan either way.
            return new RenewConsumptionDetailResponse { IsExecuted = result.ModifiedCount > 0, MarketplaceConsumptionDetail = detail };
        }

        public async Task<bool> UpdateAutoRenewal(string itemId, bool isAutoRenewalActive)
        {
            // MatchedCount is used, so the result is true whenever the plan exists, even if the
            // flag already had the requested value.
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketplaceConsumptionDetail>(nameof(MarketplaceConsumptionDetail) + "s")
                .UpdateOneAsync(x => x.ItemId == itemId,
                Builders<MarketplaceConsumptionDetail>.Update.Set(x => x.IsRecurringAllowed, isAutoRenewalActive))).MatchedCount > 0;
        }

        public async Task<bool> DisableRecurringPayment(string configId, string packageId, string packageConsumptionId)
        {
            // No organization is in the filter, so every plan of this app, package and package
            // consumption loses auto renewal. The result is true once acknowledged, even with no
            // match.
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketplaceConsumptionDetail>(nameof(MarketplaceConsumptionDetail) + "s")
                .UpdateManyAsync(
                x => x.MarketplaceConfigurationId == configId && x.MarketplacePackageId == packageId && x.MarketplacePackageConsumptionId == packageConsumptionId,
                Builders<MarketplaceConsumptionDetail>.Update.Set(x => x.IsRecurringAllowed, false))).IsAcknowledged;
        }

        public async Task<bool> DisableExpiredMarketplacePlan(string itemId)
        {
            // True whenever the plan exists, including when it was already inactive.
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketplaceConsumptionDetail>(nameof(MarketplaceConsumptionDetail) + "s")
                .UpdateOneAsync(x => x.ItemId == itemId,
                Builders<MarketplaceConsumptionDetail>.Update.Set(x => x.IsActive, false))).MatchedCount > 0;
        }

        /// <summary>
        /// Active plans without auto renewal whose expiry has passed.
        /// </summary>
        public Task<List<ExpiredMarketplacePlansReponse>> GetExpiredMarketplacePlans()
        {
            // The clock is read once, so the same instant goes into the filter.
            var now = DateTime.UtcNow;
            return ExpiredPlans(x => x.IsActive && !x.IsRecurringAllowed && x.ExpiredOn < now);
        }

        /// <summary>
        /// Active plans with auto renewal that expire within the next seven days.
        /// </summary>
        public Task<List<ExpiredMarketplacePlansReponse>> GetExpiredMarketplacePlansForReminder()
        {
            var now = DateTime.UtcNow;
            // The window runs from now, inclusive, to seven days later, exclusive. A plan expiring
            // in exactly seven days is not yet reminded, and one already past expiry is left to
            // the renewal query.
            var until = now.AddDays(7);
            return ExpiredPlans(x => x.IsActive && x.IsRecurringAllowed && x.ExpiredOn >= now && x.ExpiredOn < until);
        }

        /// <summary>
        /// Active plans with auto renewal whose expiry has passed.
        /// </summary>
        public Task<List<ExpiredMarketplacePlansReponse>> GetExpiredMarketplacePlansForRenewal()
        {
            var now = DateTime.UtcNow;
            // Same expiry test as GetExpiredMarketplacePlans, but for plans that have auto renewal
            // turned on.
            return ExpiredPlans(x => x.IsActive && x.IsRecurringAllowed && x.ExpiredOn < now);
        }

        /// <summary>
        /// Runs two queries, the plans and then their configurations, and joins them in memory, so
        /// each plan's app and licence fields come from its configuration.
        /// </summary>
        private async Task<List<ExpiredMarketplacePlansReponse>> ExpiredPlans(System.Linq.Expressions.Expression<Func<MarketplaceConsumptionDetail, bool>> filter)
        {
            var plans = await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketplaceConsumptionDetail>(nameof(MarketplaceConsumptionDetail) + "s")
                .Find(filter).ToListAsync();
            // Each configuration is fetched once, however many plans share it.
            var configIds = plans.Select(x => x.MarketplaceConfigurationId).Distinct().ToList();
            var configs = await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketplaceConfiguration>(nameof(MarketplaceConfiguration) + "s")
                .Find(x => configIds.Contains(x.ItemId)).ToListAsync();
            return plans.Select(plan =>
            {
                // A plan whose configuration is missing still appears, with null licence and app
                // fields.
                var config = configs.FirstOrDefault(x => x.ItemId == plan.MarketplaceConfigurationId);
                return new ExpiredMarketplacePlansReponse
                {
                    ItemId = plan.ItemId,
                    LicenseFeatureId = config?.LicenseFeatureId,
                    LicenseAppName = config?.LicenseAppName,
                    AppName = config?.AppName,
                    OrganizationIdentity = plan.OrganizationId,
                    Quantity = plan.Quantity,
                    ExpiredOn = plan.ExpiredOn,
                    TransactionId = plan.TransactionId,
                    PaymentDetailId = plan.PaymentDetailId,
                    CreatedBy = plan.CreatedBy,
                    Language = plan.Language
                };
            }).ToList();
        }

        public async Task<string> GetSummaryIdByOrgId(string organizationId)
        {
            // Returns the summary's _id as a string, or null when the organization has no summary.
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<BsonDocument>(MarketplaceConsumptionSummaries)
                .Find(Builders<BsonDocument>.Filter.Eq("OrganizationId", organizationId)).FirstOrDefaultAsync())?["_id"].ToString();
        }

        public async Task<string> GetOrgIdBySummaryId(string summaryId)
        {
            var summary = await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<BsonDocument>(MarketplaceConsumptionSummaries)
                .Find(Builders<BsonDocument>.Filter.Eq("_id", summaryId)).FirstOrDefaultAsync();
            // Null when no summary has the id or when its OrganizationId is absent or not a
            // string. The _id filter compares with a string, so summaries stored under a
            // non-string _id are not found.
            return summary?.GetValue("OrganizationId", BsonNull.Value) is BsonString organizationId ? organizationId.AsString : null;
        }

        #endregion

        #region Requests, payments and logs

        /// <summary>
        /// Stores the caller's request for a package and returns its id.
        /// </summary>
        public async Task<string> InsertMarketplaceRequest(string configId, string packageId, string packageConsumptionId)
        {
            // The security context is read once, so organization and user come from the same
            // snapshot.
            var context = _securityContextProvider.GetSecurityContext();
            // The request id is a new GUID string, stored as _id and returned to the caller.
            var itemId = Guid.NewGuid().ToString();
            await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<BsonDocument>(MarketplaceRequests)
                .InsertOneAsync(new BsonDocument
            {
                { "_id", itemId },
                { "MarketplaceConfigurationId", configId },
                { "MarketplacePackageId", packageId },
                { "MarketplacePackageConsumptionId", packageConsumptionId ?? string.Empty },
                { "OrganizationId", context.OrganizationId ?? string.Empty },
                { "CreatedBy", context.UserId ?? string.Empty },
                { "CreateDate", DateTime.UtcNow },
                { "Tags", new BsonArray { MarketplaceConstants.MarketplaceRequestTag } }
            });
            return itemId;
        }

        /// <summary>
        /// True when the caller's organization already requested this package.
        /// </summary>
        public Task<bool> IsMarketplaceRequestExist(string configId, string packageId, string packageConsumptionId)
        {
            // The filter has no user, so a request by any user of the organization counts. All
            // four values must match exactly.
            var builder = Builders<BsonDocument>.Filter;
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<BsonDocument>(MarketplaceRequests)
                .Find(builder.Eq("OrganizationId", OrganizationId ?? string.Empty)
                & builder.Eq("MarketplaceConfigurationId", configId) & builder.Eq("MarketplacePackageId", packageId)
                & builder.Eq("MarketplacePackageConsumptionId", packageConsumptionId ?? string.Empty)).AnyAsync();
        }

        /// <summary>
        /// The stored payment of the payment initialization; it counts as authorized only when its
        /// status says so, and a missing payment is not authorized.
        /// </summary>
        public async Task<CustomPaymentDetail> GetPaymaentDetail(string paymentInitializeId)
        {
            // Looked up by ItemId, so the payment initialization id must be the payment's own id.
            var payment = await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<PaymentDetail>(nameof(PaymentDetail) + "s")
                .Find(x => x.ItemId == paymentInitializeId).FirstOrDefaultAsync();
            // Always returns an object, even when the payment is missing; in that case ItemId
            // echoes the given id and every other field is null or false.
            return new CustomPaymentDetail
            {
                ItemId = payment?.ItemId ?? paymentInitializeId,
                IsPaymentAuthorized = string.Equals(payment?.PaymentStatus, "Authorized", StringComparison.OrdinalIgnoreCase),
                TransactionId = payment?.TransactionId,
                CardNumber = payment?.CardDetails?.MaskedNumber,
                PaymentMethod = payment?.PaymentMethod
            };
        }

        public async Task<string> InsertMarketPlaceTransactionLog(MarketPlaceTransactionLog transactionLog)
        {
            // An id is generated only when the log has none, and it is written into the caller's
            // object, which is then stored and whose id is returned.
            transactionLog.ItemId ??= Guid.NewGuid().ToString();
            await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MarketPlaceTransactionLog>(nameof(MarketPlaceTransactionLog) + "s")
                .InsertOneAsync(transactionLog);
            return transactionLog.ItemId;
        }

        #endregion

        #region Organizations, users and languages

        public async Task<CompanyInfo> GetCompanyInfoByOrgId(string organizationId)
        {
            var company = await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<ArcCompany>(nameof(ArcCompany) + "s")
                .Find(x => x.ItemId == organizationId).FirstOrDefaultAsync();
            // Null when the company is missing. Email is the first listed email address, or null
            // when the company has none.
            return company == null ? null : new CompanyInfo { Name = company.Name, Email = company.Emails?.FirstOrDefault()?.Email };
        }

        public async Task<UserBasicInfo> GetUserInfo(string userId)
        {
            // A user's person is found through CreatedBy, the same rule used for persons
            // elsewhere. The first match wins when several exist.
            var person = await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<Person>(nameof(Person) + "s")
                .Find(x => x.CreatedBy == userId).FirstOrDefaultAsync();
            return person == null ? null : new UserBasicInfo { Mail = person.Email, FirstName = person.FirstName, LastName = person.LastName };
        }

        public async Task<string> GetUserEmail(string userId)
        {
            // Null when the user has no person.
            return (await GetUserInfo(userId))?.Mail;
        }

        /// <summary>
        /// The admins of the caller's organization.
        /// </summary>
        public async Task<List<AdminInfoResponse>> GetAdminList()
        {
            // Admins are the persons whose Roles contain "admin_" followed by the caller's
            // organization id. For organization X the role looked for is "admin_X".
            var adminRole = $"admin_{OrganizationId}";
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<Person>(nameof(Person) + "s")
                .Find(x => x.Roles.Contains(adminRole)).ToListAsync())
                .Select(x => new AdminInfoResponse { Email = x.Email, FirstName = x.FirstName, LastName = x.LastName }).ToList();
        }

        /// <summary>
        /// The invoice texts per language, from the marketplace's UILM files (Content is a JSON object
        /// of key and text).
        /// </summary>
        public async Task<Dictionary<string, Dictionary<string, string>>> GetInvoiceLanguages()
        {
            // Only UILM files of the marketplace module are read. They are grouped by language,
            // and only the first file of each language is parsed, so later files with the same
            // language are ignored.
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<UilmFile>(nameof(UilmFile) + "s")
                .Find(x => x.ModuleName == MarketplaceConstants.MarketplaceUilmModuleName).ToListAsync())
            .GroupBy(x => x.Language)
            .ToDictionary(x => x.Key, x => JsonConvert.DeserializeObject<Dictionary<string, string>>(x.First().Content));
        }

        #endregion
    }
}
