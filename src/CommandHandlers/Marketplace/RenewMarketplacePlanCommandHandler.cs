/*
 * Charges the stored payment profile of each marketplace plan that is due for renewal, then
 * extends that plan's licensing. HandleAsync gets the due plans from the repository. For each plan
 * it gets a user token from GetToken and posts a recurring-payment request to the payment service
 * with that token. Only a response body with StatusCode 0 leads on to UpdateFeatureLicensing. That
 * method renews the consumption record and rewrites each matching licensing specification using
 * ProcessArcFeatureLicensing. The IDs of plans whose payment succeeded are returned with OK, and
 * any exception ends the whole run with BadRequest and the exception message.
 */
using Arc.Licensing.Management.Contracts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Licensing.Management.Driver;
using System.Net;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Marketplace
{
    public class RenewMarketplacePlanCommandHandler : ICommandHandler<RenewMarketplacePlanCommand, MarketplaceResponse>
    {
        /// <summary>
        /// Prefix for the payment-service URL built in HandleAsync. The endpoint path is appended
        /// by plain string concatenation, so this value must supply the scheme and host.
        /// </summary>
        private readonly string _baseUrl;
        private readonly ILogger<RenewMarketplacePlanCommandHandler> _logger;
        private readonly IServiceClient _serviceClient;
        private readonly AccessTokenProvider _accessTokenProvider;
        private readonly IMarketPlaceRepository _marketPlaceRepository;
        private readonly ILicensingServiceClient _iLicensingServiceClient;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly MarketplaceInvoiceGeneratorService _marketplaceInvoiceGeneratorService;

        public RenewMarketplacePlanCommandHandler(IConfiguration configuration,
            IServiceClient serviceClient,
            AccessTokenProvider accessTokenProvider,
            IMarketPlaceRepository marketPlaceRepository,
            ILicensingServiceClient licensingServiceClient,
            ISecurityContextProvider securityContextProvider,
            ILogger<RenewMarketplacePlanCommandHandler> logger,
            MarketplaceInvoiceGeneratorService marketplaceInvoiceGeneratorService)
        {
            _logger = logger;
            _serviceClient = serviceClient;
            _accessTokenProvider = accessTokenProvider;
            _iLicensingServiceClient = licensingServiceClient;
            _marketPlaceRepository = marketPlaceRepository;
            _baseUrl = configuration["Microservice_Base_Url"];
            _securityContextProvider = securityContextProvider;
            _marketplaceInvoiceGeneratorService = marketplaceInvoiceGeneratorService;
        }

        /// <summary>
        /// Only the asynchronous path is supported, so callers must use HandleAsync.
        /// </summary>
        public MarketplaceResponse Handle(RenewMarketplacePlanCommand command)
        {
            throw new NotSupportedException();
        }

        public async Task<MarketplaceResponse> HandleAsync(RenewMarketplacePlanCommand command)
        {
            _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} " +
                $"- Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");

            try
            {
                var returnData = new List<string>();
                // The repository alone decides which plans are due, and this handler does no
                // further filtering. An empty result still returns OK with an empty ID list.
                var expiredPlans = await _marketPlaceRepository.GetExpiredMarketplacePlansForRenewal();

                foreach (var expiredPlan in expiredPlans)
                {
                    // The charge uses the payment profile saved on the plan, so no card data comes
                    // from the command.
                    var payload = new
                    {
                        PaymentMethod = "STRIPE",
                        CustomerPaymentProfileId = expiredPlan.PaymentDetailId
                    };

                    // The token is issued for the plan's creator with admin roles for the plan's
                    // organization. The payment call and the licensing lookup then run as that
                    // user, not as the caller who started the renewal.
                    var token = await GetToken(expiredPlan.CreatedBy, expiredPlan.OrganizationIdentity);

                    var request = new HttpRequestMessage
                    {
                        RequestUri = new Uri(_baseUrl + "/api/payment-service/PaymentService/PaymentCommand/AuthorizeRecurringPayment"),
                        Method = HttpMethod.Post,
                        Content = new StringContent(JsonConvert.SerializeObject(payload),
                        Encoding.UTF8,
                        "application/json")
                    };

                    request.Headers.Authorization = new AuthenticationHeaderValue("bearer", token);
                    var responseRaw = await _serviceClient.SendToHttpAsync(request);

                    // The body is parsed whatever the HTTP status. Success is judged by the
                    // StatusCode field inside the JSON, not by the HTTP code. A body that
                    // deserializes to null makes the next line throw, and the catch below then
                    // ends the run.
                    var responseString = await responseRaw.Content.ReadAsStringAsync();
                    var response = JsonConvert.DeserializeObject<RecurringPaymentResponse>(responseString);
                    // Any non-zero StatusCode skips the plan without a log entry, and its ID is
                    // not returned.
                    if (response.StatusCode == 0)
                    {
                        // The PaymentDetailId from the payment response is passed on, not the one
                        // stored on the plan, so the renewed consumption record points at the new
                        // payment.
                        await UpdateFeatureLicensing(expiredPlan, response.PaymentDetailId, token);
                        returnData.Add(expiredPlan.ItemId);
                    }
                }

                _logger.LogInformation("Auto renewed Ids - " + JsonConvert.SerializeObject(returnData));

                // Plans charged before an exception stay charged. Their IDs are lost, though,
                // because the catch returns only the error.
                return MarketplaceCustomResponse
                    .Build()
                    .WithStatusCode(HttpStatusCode.OK)
                    .WithResult(returnData);
            }
            catch (Exception ex)
            {
                _logger.LogError("AutoRenewal Error - " + JsonConvert.SerializeObject(ex));

                return MarketplaceCustomResponse
                    .Build()
                    .WithError(ex.Message)
                    .WithStatusCode(HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Renews the consumption record first and touches licensing only when that write reports
        /// IsExecuted. The renewed record's Quantity and ExpiredOn drive the new limits.
        /// </summary>
        private async Task UpdateFeatureLicensing(ExpiredMarketplacePlansReponse expiredPlan, string paymentDetailId, string token)
        {
            _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} " +
            $"- Time {DateTime.Now} - Payment Method TransactionId {expiredPlan.TransactionId}");

            var renewResponse = await _marketPlaceRepository.RenewConsumptionDetails(expiredPlan.ItemId, paymentDetailId);
            await _marketPlaceRepository.GetCompanyInfoByOrgId(expiredPlan.OrganizationIdentity);
            if (renewResponse.IsExecuted)
            {
                _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} " +
                $"- Time {DateTime.Now} - Marketplace DB Update for TransactionId {expiredPlan.TransactionId}");

                // Both the app-level entry and the feature entry are fetched so both can be
                // extended together. For example, app "X" with feature "Y" gives ["X","Y"]. When
                // the two names are equal, the next step cuts the list to one ID so the same
                // specification is not requested twice.
                List<string> featureIds = new() { expiredPlan.LicenseAppName, expiredPlan.LicenseFeatureId };

                if (expiredPlan.LicenseAppName == expiredPlan.LicenseFeatureId)
                {
                    featureIds = new() { expiredPlan.LicenseAppName };
                }

                // The lookup uses the plan creator's token and the plan's organization, so only
                // that organization's specifications come back.
                var allFeatures = await _iLicensingServiceClient.GetLicensingSpecifications(new GetLicensingSpecificationsCommand()
                {
                    FeatureIds = featureIds,
                    OrganizationId = expiredPlan.OrganizationIdentity
                }, token);

                foreach (var arcFeature in allFeatures)
                {
                    var requestBody = new UpdateLicensingSpecificationCommand
                    {
                        ArcFeatureLicensing = ProcessArcFeatureLicensing(arcFeature, expiredPlan.LicenseFeatureId, renewResponse.MarketplaceConsumptionDetail.Quantity, renewResponse.MarketplaceConsumptionDetail.ExpiredOn)
                    };

                    // The update is sent with the current caller's security context, not with the
                    // per-plan token used for the lookup.
                    var securityContext = _securityContextProvider.GetSecurityContext();
                    _iLicensingServiceClient.UpdateLicensingSpecification(requestBody, securityContext, null);
                    _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} " +
                    $"- Time {DateTime.Now} - FeatureLicensing Updated for {arcFeature.FeatureId}-{arcFeature.OrganizationId}");
                }
            }
        }

        /// <summary>
        /// Builds a full replacement specification rather than a patch. Role and user lists are
        /// emptied, permission and over-use flags are switched off, and licensing, limits and
        /// expiry are switched on. ExpiryDate takes the later of the stored date and the renewed
        /// ExpiredOn, so a renewal never shortens access. UsageLimit grows only on the entry whose
        /// FeatureId matches the plan's feature. For example, a limit of 100 with newQuantity 50
        /// becomes 150 there, while the app-level entry keeps 100.
        /// </summary>
        private ArcFeatureLicensing ProcessArcFeatureLicensing(GetLicensingSpecificationResponse arcFeature, string featureId, int newQuantity, DateTime expiredOn)
        {
            return new ArcFeatureLicensing()
            {
                AllowedRoleIds = new List<string>(),
                AllowedUserIds = new List<string>(),
                FeatureId = arcFeature.FeatureId,
                ItemId = arcFeature.ItemId,
                OrganizationId = arcFeature.OrganizationId,
                RolePermissionRequired = false,
                UserPermissionRequired = false,
                Usage = arcFeature.Usage,
                ExpiryDate = arcFeature.ExpiryDate > expiredOn ? arcFeature.ExpiryDate : expiredOn,
                CanOverUse = false,
                HasExpiryDate = true,
                IsLicensed = true,
                IsLimitEnable = true,
                OverUseLimit = 0,
                UsageLimit = arcFeature.FeatureId == featureId ? arcFeature.UsageLimit + newQuantity : arcFeature.UsageLimit,
                IsLicensingEnable = arcFeature.IsLicensingEnable
            };
        }

        /// <summary>
        /// The tenant comes from the current security context, while the user and organization come
        /// from the plan. The token therefore carries appuser, companyadmin and admin_{orgId} for
        /// the plan's organization.
        /// </summary>
        private async Task<string> GetToken(string userId, string orgId)
        {
            return await _accessTokenProvider.CreateForUserAsync(
                    TokenInfo.CreateForUser(
                        _securityContextProvider.GetSecurityContext().TenantId,
                        userId,
                        new List<string> { "appuser", $"admin_{orgId}", "companyadmin" }));
        }
    }
}
