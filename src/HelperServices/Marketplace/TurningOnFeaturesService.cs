/*
 * Turns an organization's purchased marketplace plans into enabled feature licenses.
 * TurnOnAFeature works out the organization and loads the plans' consumption records and then
 * their packages. It builds per-feature entries from them and merges those into the organization's
 * current license specifications from the licensing service. It submits the result as one
 * subscription change, records a transaction log on each return path and, when a user name is
 * given, queues a user role map rebuild. The organization id and security context are stored in
 * fields at the start of TurnOnAFeature and read by the helpers, so concurrent calls on one
 * instance would overwrite each other's values.
 */
using Arc.Licensing.Management.Contracts;
using Microsoft.Extensions.Logging;
using MongoDB.Driver;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Entities.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcMarketplace;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Licensing.Management.Driver;
using System.Text.Json;

namespace Dalsalix.Blocks.Business.Signature.Services.HelperServices.Marketplace;

public class TurningOnFeaturesService
{
    private readonly Microsoft.Extensions.Logging.ILogger<TurningOnFeaturesService> _logger;
    private readonly CommandHandler _commandHandler;
    private readonly AccessTokenProvider _accessTokenProvider;
    private readonly IMarketPlaceRepository _marketPlaceRepository;
    private readonly ILicensingServiceClient _iLicensingServiceClient;
    private readonly ISecurityContextProvider _securityContextProvider;
    private readonly IServiceClient _serviceClient;
    /// <summary>
    /// Set by TurnOnAFeature and read by MakeArcFeatureLicensesPayload and InsertTransactionLog;
    /// empty until the first call.
    /// </summary>
    private string _organizationId;
    private SecurityContext _context;
    public TurningOnFeaturesService(
        Microsoft.Extensions.Logging.ILogger<TurningOnFeaturesService> logger,
        CommandHandler commandHandler,
        AccessTokenProvider accessTokenProvider,
        IMarketPlaceRepository marketPlaceRepository,
        ILicensingServiceClient licensingServiceClient,
        ISecurityContextProvider securityContextProvider,
        IServiceClient serviceClient)
    {
        _logger = logger;
        _commandHandler = commandHandler;
        _accessTokenProvider = accessTokenProvider;
        _marketPlaceRepository = marketPlaceRepository;
        _iLicensingServiceClient = licensingServiceClient;
        _securityContextProvider = securityContextProvider;
        _serviceClient = serviceClient;
    }
    #region Turn on a feature
    /// <summary>
    /// Returns false at the first missing input (organization, consumption records or packages),
    /// and otherwise returns the subscription change result, which is also logged.
    /// </summary>
    public async Task<bool> TurnOnAFeature(TurnOnFeatureCommand command)
    {
        _context = _securityContextProvider.GetSecurityContext();
        // An explicit organization id on the command wins; the caller's security context is the
        // fallback, so an empty or whitespace command value counts as absent.
        _organizationId = string.IsNullOrWhiteSpace(command.OrganizationId) ? _context.OrganizationId : command.OrganizationId;
        if (string.IsNullOrWhiteSpace(_organizationId))
        {
            await InsertTransactionLog(command, "TurnOnAFeature failed. Organization id missing", false);
            _logger.LogError("TurnOnAFeature failed. Organization id missing");
            return false;
        }

        // PlanIds are looked up as consumption record ids; each record points to its package
        // through MarketplacePackageId.
        var consumtionDetails = await _marketPlaceRepository.GetMarketplaceConsumptionDetailsByIds(command.PlanIds);
        if (consumtionDetails == null || consumtionDetails.Count == 0)
        {
            await InsertTransactionLog(command, "TurnOnAFeature failed. consumtionDetails not found or empty", false);
            _logger.LogError("TurnOnAFeature failed. consumtionDetails not found or empty");
            return false;
        }

        var packageDetails = await _marketPlaceRepository.GetMarketplacePackageDetails(consumtionDetails.Select(x => x.MarketplacePackageId).ToList());
        if (packageDetails == null || packageDetails.Count == 0)
        {
            await InsertTransactionLog(command, "TurnOnAFeature failed. packageDetails not found or empty", false);
            _logger.LogError("TurnOnAFeature failed. packageDetails not found or empty");
            return false;
        }

        (List<ConsumptionPackageDetail> consumptionPackageDetails, Dictionary<string, bool> consumptionMatchWithPackageDetails) = await MakeFeatureLicensesPayload(consumtionDetails, packageDetails);

        // Feature ids with no existing license specification produce no entry, because that method
        // only iterates the specifications returned by the licensing service.
        List<ArcFeatureLicensing> featureLicenses = await MakeArcFeatureLicensesPayload(consumptionPackageDetails);

        var response = await EnableForArcFeatureLicensing(featureLicenses);

        // The log body holds the result plus a map from each consumption id to whether its package
        // was found, so partial matches stay visible even when the overall result is true.
        await InsertTransactionLog(command, JsonSerializer.Serialize(new { response, details = consumptionMatchWithPackageDetails }), response);
        if (!string.IsNullOrWhiteSpace(command.UserName))
        {
            // The queued message is sent without awaiting a reply and does not affect the returned
            // value.
            _serviceClient.SendToQueue<bool>("SignatureBusinessQueue", new Commands.GenerateUserRoleMapCommand
            {
                Email = command.UserName,
                FromClassName = nameof(TurningOnFeaturesService),
                SendDateTime = DateTime.Now,
                ServiceName = "SignatureBusiness",
                OrganizationId = command.OrganizationId,
                ModifiedById = "during set up organization",
                ModifiedByEmail = "during set up organization",
            });
        }
        return response;
    }

    /// <summary>
    /// Returns the entries to license and a per-consumption match map. Entries for main features
    /// come first and carry only a FeatureId, with no expiry or quantity.
    /// </summary>
    private async Task<(List<ConsumptionPackageDetail>, Dictionary<string, bool>)> MakeFeatureLicensesPayload(List<MarketplaceConsumptionDetail> consumtionDetails, List<MarketplacePackageDetail> packageDetails)
    {
        List<ConsumptionPackageDetail> consumptionPackageDetails = new(); //That are being transacted
        var mainFeatureIds = packageDetails.Select(x => x.MainFeatureId).ToList();

        if (mainFeatureIds.Any())
        {
            // Keeps only the main features the repository flags true; any flagged false are
            // dropped and get no entry.
            mainFeatureIds = (await _marketPlaceRepository.GetAppNameWithCheckSubfeature(mainFeatureIds)).Where(x => x.Value).Select(x => x.Key).ToList();
            foreach (var mainFeatureId in mainFeatureIds)
            {
                consumptionPackageDetails.Add(new()
                {
                    FeatureId = mainFeatureId
                });
            }
        }

        Dictionary<string, bool> consumptionMatchWithPackageDetails = new();
        foreach (var consumption in consumtionDetails)
        {
            // Consumptions whose package was not among the loaded packages are recorded as false
            // and left out of the payload.
            MarketplacePackageDetail marketplacePackageDetail = packageDetails.FirstOrDefault(x => x.ItemId == consumption.MarketplacePackageId);
            if (marketplacePackageDetail == null)
            {
                // Dictionary.Add throws on a repeated key, so each consumption ItemId must be
                // distinct.
                consumptionMatchWithPackageDetails.Add(consumption.ItemId, false);
                continue;
            }
            consumptionMatchWithPackageDetails.Add(consumption.ItemId, true);
            consumptionPackageDetails.Add(new()
            {
                FeatureId = marketplacePackageDetail.FeatureId,
                ExpiredOn = consumption.ExpiredOn,
                Quantity = consumption.Quantity,
            });
        }
        return (consumptionPackageDetails, consumptionMatchWithPackageDetails);
    }

    /// <summary>
    /// Reads the organization's current limits and expiry for every feature in the entries, then
    /// widens them with the purchased amounts. Every resulting license is switched on with limits
    /// enforced and overuse off.
    /// </summary>
    private async Task<List<ArcFeatureLicensing>> MakeArcFeatureLicensesPayload(List<ConsumptionPackageDetail> consumptionPackageDetails)
    {
        List<ArcFeatureLicensing> arcFeatureLicensing = new();

        //Get to learn the currently active package of the Organization. i.e >> usageLimits, expirationDates and etc..
        var arcFeatureLicenses = await _iLicensingServiceClient.GetLicensingSpecifications(
            new GetLicensingSpecificationsCommand
            {
                FeatureIds = consumptionPackageDetails.Select(x => x.FeatureId).ToList(),
                OrganizationId = _organizationId
            },
            await GetTheAccessToken(_context.OauthBearerToken)
        );

        //Merge the usageLimit, expirationDate with Currently Active Package.
        foreach (var arcFeatureLicense in arcFeatureLicenses)
        {
            // FirstOrDefault takes the first entry for a feature id. A main feature entry is added
            // ahead of package entries, so it is the one matched if both share an id.
            var consumptionPackageDetail = consumptionPackageDetails.FirstOrDefault(x => x.FeatureId == arcFeatureLicense.FeatureId);
            var expirationDate = arcFeatureLicense.ExpiryDate;
            var usageLimit = arcFeatureLicense.UsageLimit;
            if (consumptionPackageDetail != null)
            {
                // The later of the existing expiry and the purchased expiry is kept, so a purchase
                // never shortens a license.
                expirationDate = arcFeatureLicense.ExpiryDate > consumptionPackageDetail.ExpiredOn ? arcFeatureLicense.ExpiryDate : consumptionPackageDetail.ExpiredOn; //max value
                // Purchased quantity is added on top of the current limit; for example, a limit of
                // 100 plus a quantity of 50 gives 150.
                usageLimit = arcFeatureLicense.UsageLimit + consumptionPackageDetail.Quantity;
            }

            //Converting ArcFeatureLicense To ArcFeatureLicensing.
            arcFeatureLicensing.Add(new ArcFeatureLicensing
            {
                AllowedRoleIds = new List<string>(),
                AllowedUserIds = new List<string>(),
                FeatureId = arcFeatureLicense.FeatureId,
                ItemId = arcFeatureLicense.ItemId,
                OrganizationId = arcFeatureLicense.OrganizationId,
                RolePermissionRequired = false,
                UserPermissionRequired = false,
                Usage = arcFeatureLicense.Usage,
                CanOverUse = false,
                ExpiryDate = expirationDate,
                HasExpiryDate = true,
                IsLicensed = true,
                IsLimitEnable = true,
                OverUseLimit = 0,
                UsageLimit = usageLimit,
                IsLicensingEnable = true,
            });
        }
        return arcFeatureLicensing;
    }

    /// <summary>
    /// Sends every merged license in one command through the command handler and reports only its
    /// Success flag.
    /// </summary>
    private async Task<bool> EnableForArcFeatureLicensing(List<ArcFeatureLicensing> featureLicenses)
    {
        var alterOrganizationSubscriptionCommand = new AlterOrganizationSubscriptionCommand
        {
            ArcFeatureLicensing = featureLicenses
        };
        var result = await _commandHandler.SubmitAsync<AlterOrganizationSubscriptionCommand, AlterOrganizationSubscriptionResponse>(alterOrganizationSubscriptionCommand);
        return result.Success;
    }

    #region INsert transaction report
    /// <summary>
    /// Writes one log record per call under a fresh GUID, with the serialized command and the
    /// organization id resolved in TurnOnAFeature. It relies on _context being set, so it can only
    /// run after TurnOnAFeature has read the security context.
    /// </summary>
    private async Task<string> InsertTransactionLog(TurnOnFeatureCommand command, string response, bool success)
    {
        var transactionLog = new MarketPlaceTransactionLog
        {
            ItemId = Guid.NewGuid().ToString(),
            CreatedBy = _context.UserId,
            CreateDate = DateTime.Now,
            TransactionStep = TransactionStep.FeatureTurnOn,
            Command = JsonSerializer.Serialize(command),
            PaymentInitializeId = command.PaymentInitializeId,
            OrganizationId = _organizationId,
            Response = response,
            Success = success,
        };
        return await _marketPlaceRepository.InsertMarketPlaceTransactionLog(transactionLog);
    }
    #endregion
    #endregion

    /// <summary>
    /// Exchanges the caller's bearer token through the access token provider for the token passed
    /// to the licensing service.
    /// </summary>
    private async Task<string> GetTheAccessToken(string accessToken)
    {
        var token = await _accessTokenProvider.CreateFromAccessTokenAsync(accessToken);
        return token;
    }
}
