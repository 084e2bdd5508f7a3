/*
 * Processes every marketplace plan the repository reports as expired, one after another. For each
 * plan it creates an access token for the plan's creator, reads the licensing specifications for
 * the plan's app and feature, and builds new licensing entries. In those entries, the plan's
 * feature has its usage and usage limit reduced by the plan quantity, and a feature stops being
 * licensed once its expiry is no later than the plan's expiry. The entries are submitted as an
 * AlterOrganizationSubscriptionCommand, then the plan is disabled and the outcome is stored on it.
 * The plan list is returned with OK. Any exception ends the loop and returns BadRequest, while
 * plans already processed keep their changes.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Licensing.Management.Driver;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Marketplace
{
    public class CheckMarketplacePlanValidityCommandHandler : ICommandHandler<CheckMarketplacePlanValidityCommand, MarketplaceResponse>
    {
        /// <summary>
        /// Sends the AlterOrganizationSubscriptionCommand through the shared command pipeline
        /// instead of calling a handler directly.
        /// </summary>
        private readonly CommandHandler _commandHandler;
        private readonly AccessTokenProvider _accessTokenProvider;
        private readonly IMarketPlaceRepository _marketPlaceRepository;
        private readonly ILicensingServiceClient _iLicensingServiceClient;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly ILogger<CheckMarketplacePlanValidityCommandHandler> _logger;

        public CheckMarketplacePlanValidityCommandHandler(CommandHandler commandHandler, AccessTokenProvider accessTokenProvider,
            IMarketPlaceRepository marketPlaceRepository, ILicensingServiceClient licensingServiceClient, ISecurityContextProvider securityContextProvider,
            ILogger<CheckMarketplacePlanValidityCommandHandler> logger)
        {
            _logger = logger;
            _commandHandler = commandHandler;
            _accessTokenProvider = accessTokenProvider;
            _marketPlaceRepository = marketPlaceRepository;
            _iLicensingServiceClient = licensingServiceClient;
            _securityContextProvider = securityContextProvider;
        }
        /// <summary>
        /// Blocks on HandleAsync. Exceptions not caught inside it arrive wrapped in an
        /// AggregateException.
        /// </summary>
        public MarketplaceResponse Handle(CheckMarketplacePlanValidityCommand command)
        {
            return HandleAsync(command).Result;
        }
        public async Task<MarketplaceResponse> HandleAsync(CheckMarketplacePlanValidityCommand command)
        {
            _logger.LogInformation($"{System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName} - {System.Reflection.MethodBase.GetCurrentMethod().Name} " +
                $"- Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
            try
            {
                var expiredMarketplacePlans = await _marketPlaceRepository.GetExpiredMarketplacePlans();
                foreach (var expiredMarketplacePlan in expiredMarketplacePlans)
                {
                    // Sends the app name, plus the feature id only when it differs, so no id is
                    // repeated. For example, app "X" with feature "X" sends ["X"], and app "X"
                    // with feature "Y" sends ["X","Y"].
                    var featureIds = (expiredMarketplacePlan.LicenseAppName == expiredMarketplacePlan.LicenseFeatureId) ? new List<string>
                    {
                        expiredMarketplacePlan.LicenseAppName
                    } : new List<string>
                    {
                        expiredMarketplacePlan.LicenseAppName,
                        expiredMarketplacePlan.LicenseFeatureId
                    };
                    // The token is issued for the user who created the plan, within that plan's
                    // organization, not for the caller of this command.
                    var accessToken = await GetToken(expiredMarketplacePlan.CreatedBy, expiredMarketplacePlan.OrganizationIdentity);
                    var licensingSpecification = await _iLicensingServiceClient.GetLicensingSpecifications(new global::Arc.Licensing.Management.Contracts.GetLicensingSpecificationsCommand
                    {
                        FeatureIds = featureIds,
                        OrganizationId = expiredMarketplacePlan.OrganizationIdentity
                    }, accessToken);
                    // Builds one replacement entry for each subscription returned by the licensing
                    // service.
                    var arcFeatureLicensings = new List<global::Arc.Licensing.Management.Contracts.ArcFeatureLicensing>();
                    foreach (var subscription in licensingSpecification)
                    {
                        // IsLicensed is false when the subscription's ExpiryDate is on or before
                        // the plan's ExpiredOn. Only the subscription whose FeatureId equals the
                        // plan's LicenseFeatureId has Usage and UsageLimit reduced by Quantity,
                        // with a floor of zero. For example, UsageLimit 10 with Quantity 3 becomes
                        // 7, and UsageLimit 2 with Quantity 3 becomes 0. All other subscriptions
                        // keep their values.
                        arcFeatureLicensings.Add(new global::Arc.Licensing.Management.Contracts.ArcFeatureLicensing
                        {
                            // Every entry drops role and user restrictions, turns off overuse with
                            // a limit of 0, and enforces both the expiry date and the usage limit.
                            AllowedRoleIds = new List<string>(),
                            AllowedUserIds = new List<string>(),
                            ExpiryDate = subscription.ExpiryDate,
                            FeatureId = subscription.FeatureId,
                            ItemId = subscription.ItemId,
                            OrganizationId = subscription.OrganizationId,
                            RolePermissionRequired = false,
                            UserPermissionRequired = false,
                            CanOverUse = false,
                            HasExpiryDate = true,
                            IsLicensed = subscription.ExpiryDate <= expiredMarketplacePlan.ExpiredOn ? false : true,
                            IsLimitEnable = true,
                            OverUseLimit = 0,
                            Usage = subscription.FeatureId == expiredMarketplacePlan.LicenseFeatureId ? ((subscription.Usage - expiredMarketplacePlan.Quantity >= 0) ? subscription.Usage - expiredMarketplacePlan.Quantity : 0) : subscription.Usage,
                            UsageLimit = (subscription.FeatureId == expiredMarketplacePlan.LicenseFeatureId) ? ((subscription.UsageLimit - expiredMarketplacePlan.Quantity >= 0) ? subscription.UsageLimit - expiredMarketplacePlan.Quantity : 0) : subscription.UsageLimit,
                            IsLicensingEnable = true
						});
                    }
                    // All entries for one plan go out in a single command. An empty specification
                    // list therefore sends a command with no entries.
                    var updateOrganizationCommand = new AlterOrganizationSubscriptionCommand
                    {
                        ArcFeatureLicensing = arcFeatureLicensings
                    };

                    // The subscription is changed before the plan is disabled. If submitting
                    // throws, this plan is not disabled and the remaining plans are not processed.
                    await _commandHandler.SubmitAsync<AlterOrganizationSubscriptionCommand, AlterOrganizationSubscriptionResponse>(updateOrganizationCommand);
                    // Success records the repository's result for this plan, and it is returned
                    // with the plan in the response.
                    expiredMarketplacePlan.Success = await _marketPlaceRepository.DisableExpiredMarketplacePlan(expiredMarketplacePlan.ItemId);
                }

                _logger.LogInformation("Expired plans - " + JsonConvert.SerializeObject(expiredMarketplacePlans));
                return MarketplaceCustomResponse.Build().WithStatusCode(HttpStatusCode.OK).WithResult(expiredMarketplacePlans);
            }
            catch (Exception ex)
            {
                // The whole exception is serialized into the log. The caller receives only its
                // message.
                _logger.LogError("Expired plans Error - " + JsonConvert.SerializeObject(ex));

                return MarketplaceCustomResponse.Build().WithError(ex.Message).WithStatusCode(HttpStatusCode.BadRequest);
            }
        }
        /// <summary>
        /// Creates a user-scoped token using the caller's tenant and the given user id, with the
        /// roles appuser, companyadmin and admin_ followed by the organization id.
        /// </summary>
        private async Task<string> GetToken(string userId, string orgId) =>
           await _accessTokenProvider.CreateForUserAsync(DalsalixBlocks.Genesis.Framework.Infrastructure.TokenInfo.CreateForUser(
            _securityContextProvider.GetSecurityContext().TenantId,
            userId,
            new List<string>
            {
                "appuser",
                "admin_" + orgId,
                "companyadmin"
            }));
    }
}
