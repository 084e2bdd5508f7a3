/*
 * Runs one payment request through a fixed sequence. The command is validated, each chosen package
 * and consumption entry is looked up, and free or unknown entries are rejected. The handler then
 * sums price plus tax and posts that amount to the payment service with the caller's bearer token.
 * A transaction log is written for both success and failure before the response is chosen. Every
 * failure, including thrown exceptions, comes back as a MarketplaceResponse with BadRequest, so
 * callers never see an exception.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Entities.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Utilities.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Validator.Marketplace;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Marketplace
{
    /// <summary>
    /// Starts the payment of the chosen packages with the payment provider: the price and tax of
    /// each chosen consumption entry are summed and sent to the payment service, whose answer (the
    /// payment to confirm later with MarketplaceValidatePaymentCommand) is returned as Data.
    /// </summary>
    public class MarketplaceMakePaymentCommandHandler : ICommandHandler<MarketplaceMakePaymentCommand, MarketplaceResponse>
    {
        private readonly string _baseUrl;
        private readonly IServiceClient _serviceClient;
        private readonly IMarketPlaceRepository _marketPlaceRepository;
        private readonly MarketplaceMakePaymentValidator _validator;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly ILogger<MarketplaceMakePaymentCommandHandler> _logger;

        public MarketplaceMakePaymentCommandHandler(
            IServiceClient serviceClient,
            IConfiguration configuration,
            IMarketPlaceRepository marketPlaceRepository,
            MarketplaceMakePaymentValidator validator,
            ISecurityContextProvider securityContextProvider,
            ILogger<MarketplaceMakePaymentCommandHandler> logger)
        {
            _logger = logger;
            _validator = validator;
            _serviceClient = serviceClient;
            _marketPlaceRepository = marketPlaceRepository;
            // If this setting is missing, the request URI in CallMakePayment becomes a bare path.
            // Building the Uri then throws, and the catch block turns that into BadRequest.
            _baseUrl = configuration["Microservice_Base_Url"];
            _securityContextProvider = securityContextProvider;
        }

        public MarketplaceResponse Handle(MarketplaceMakePaymentCommand command)
        {
            // Only HandleAsync is supported. This path always throws.
            throw new NotSupportedException();
        }

        public async Task<MarketplaceResponse> HandleAsync(MarketplaceMakePaymentCommand command)
        {
            _logger.LogInformation($"{System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType?.FullName} - {System.Reflection.MethodBase.GetCurrentMethod()?.Name} - Time {DateTime.Now} -For Command - {JsonSerializer.Serialize(command)}");
            try
            {
                // Validation failures are mapped to ErrorSpecification entries and returned before
                // any repository or HTTP call.
                var validation = await _validator.ValidateAsync(command);
                if (!validation.IsValid)
                    return MarketplaceCustomResponse.Build()
                            .WithErrors(validation.Errors.Select(x => new ErrorSpecification { PropertyName = x.PropertyName, ErrorMessage = x.ErrorMessage }).ToArray())
                        .WithStatusCode(HttpStatusCode.BadRequest);

                // Package details are loaded once, for all package ids named in PaymentInfo.
                // ToList keeps the later lookups from querying the repository again.
                var packageDetails = (await _marketPlaceRepository.GetPackageDetails(command.MarketplaceConfigurationId, command.PaymentInfo.Select(x => x.PackageId))).ToList();
                // Each payment entry maps to its consumption: first the package whose ItemId
                // equals PackageId, then the consumption whose ItemId equals ConsumptionId. The
                // result is null if either is missing. The list keeps PaymentInfo's count and
                // order.
                var consumptions = command.PaymentInfo
                    .Select(x => packageDetails.FirstOrDefault(p => p.ItemId == x.PackageId)?.ConsumptionDetails?.FirstOrDefault(c => c.ItemId == x.ConsumptionId))
                    .ToList();
                // An empty PaymentInfo gives Count 0. One unknown package or consumption gives a
                // null entry. Either case rejects the whole request.
                if (consumptions.Count == 0 || consumptions.Any(x => x == null))
                {
                    return MarketplaceCustomResponse.Build().WithError(MarketplaceConstants.ActionNotPerformed)
                        .WithStatusCode(HttpStatusCode.BadRequest);
                }

                // This runs after the lookup, so unknown ids report ActionNotPerformed before the
                // free-package error.
                if (packageDetails.Any(x => x.IsFree))
                {
                    return MarketplaceCustomResponse.Build()
                        .WithErrors(new[] { new ErrorSpecification { PropertyName = "IsFree", ErrorMessage = "Free packages are not allowed" } })
                        .WithStatusCode(HttpStatusCode.BadRequest);
                }

                // Each entry adds its price plus tax. For example, price 100 at 19% gives 100 +
                // 19*100/100 = 119, and a second entry of 50 at 0% makes the total 169. Repeated
                // entries are counted each time. The divisor 100d keeps the division in floating
                // point, so 7% of 15 adds 1.05.
                var amount = consumptions.Sum(x => x.Price + x.TaxInPercentage * x.Price / 100d);
                var paymentResponse = await CallMakePayment(amount, command.RememberCard);
                var json = await paymentResponse.Content.ReadAsStringAsync();
                _logger.LogInformation("Make payment response -- " + json);
                // A non-success HTTP status leaves the response null, which counts as failure. The
                // raw body is still logged and stored.
                var makePaymentResponse = paymentResponse.IsSuccessStatusCode ? JsonSerializer.Deserialize<PaymentServiceResponse>(json) : null;

                // Anything but StatusCode 0 from the payment service means no payment was started.
                var success = makePaymentResponse != null && makePaymentResponse.StatusCode == 0;
                // The log is written before the outcome is returned, so failed attempts are
                // recorded too, with the raw response body.
                await InsertTransactionLog(command, json, success);
                if (!success)
                {
                    return MarketplaceCustomResponse.Build().WithError(MarketplaceConstants.ActionNotPerformed)
                        .WithStatusCode(HttpStatusCode.BadRequest);
                }

                // The configuration id is copied onto the payment response that goes back to the
                // caller.
                makePaymentResponse.MarketplaceConfigurationId = command.MarketplaceConfigurationId;
                return MarketplaceCustomResponse.Build().WithStatusCode(HttpStatusCode.OK).WithResult(makePaymentResponse);
            }
            catch (Exception ex)
            {
                // Any exception from the validator, repository, HTTP call or JSON parsing ends
                // here and is returned as BadRequest with its message. A failure after the log
                // insert leaves that log entry in place.
                _logger.LogInformation($"{System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType?.FullName} - {System.Reflection.MethodBase.GetCurrentMethod()?.Name} - Time {DateTime.Now} -Error message- {ex.Message}");
                return MarketplaceCustomResponse.Build()
                    .WithError(ex.Message)
                    .WithStatusCode(HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Builds one log record with a new GUID id and the current user and organization. The step
        /// is CallingToStripe and the command is stored as JSON. HandleAsync ignores the string the
        /// repository returns.
        /// </summary>
        private async Task<string> InsertTransactionLog(MarketplaceMakePaymentCommand command, string response, bool success)
        {
            var securityContext = _securityContextProvider.GetSecurityContext();
            return await _marketPlaceRepository.InsertMarketPlaceTransactionLog(new MarketPlaceTransactionLog
            {
                ItemId = Guid.NewGuid().ToString(),
                CreatedBy = securityContext.UserId,
                CreateDate = DateTime.Now,
                TransactionStep = TransactionStep.CallingToStripe,
                Command = JsonSerializer.Serialize(command),
                OrganizationId = securityContext.OrganizationId,
                Response = response,
                Success = success
            });
        }

        /// <summary>
        /// The anonymous object is serialized with the member names as written: paymentVendor,
        /// amount, currencyCode and rememberCard.
        /// </summary>
        private async Task<HttpResponseMessage> CallMakePayment(double amount, bool rememberCard)
        {
            var makePaymentCommand = new
            {
                paymentVendor = MarketplaceConstants.PaymentProvider,
                amount,
                currencyCode = MarketplaceConstants.CURRENCY,
                rememberCard
            };

            var requestMessage = new HttpRequestMessage()
            {
                RequestUri = new Uri(_baseUrl + "/api/payment-service/PaymentService/PaymentCommand/MakePayment"),
                Method = HttpMethod.Post,
                Content = new StringContent(JsonSerializer.Serialize(makePaymentCommand), Encoding.UTF8, "application/json")
            };

            // The caller's own OAuth bearer token is forwarded, so the payment service acts for
            // the same user.
            var oauthBearerToken = _securityContextProvider.GetSecurityContext().OauthBearerToken;
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue("bearer", oauthBearerToken);

            return await _serviceClient.SendToHttpAsync(requestMessage);
        }
    }
}
