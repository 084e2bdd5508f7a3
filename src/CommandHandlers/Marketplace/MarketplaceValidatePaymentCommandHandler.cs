/*
 * Confirms a marketplace payment and turns the bought packages into consumption records.
 * HandleAsync validates the command, asks the payment service over HTTP to validate the payment,
 * checks the stored payment detail is authorized, and loads the requested packages, rejecting free
 * ones. It then builds and inserts one consumption record per matched purchase, updates the other
 * consumption details, and puts three follow-up messages on a queue. Each failed check returns
 * BadRequest with a generic message, and any exception is caught and returned as BadRequest
 * carrying its message. Transaction logs are written only for the payment-validation and
 * consumption-update steps, on both success and failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using FluentValidation.Results;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Entities.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Utilities.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Validator.Marketplace;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcMarketplace;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using HttpResponseMessage = System.Net.Http.HttpResponseMessage;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Marketplace
{
    public class MarketplaceValidatePaymentCommandHandler : ICommandHandler<MarketplaceValidatePaymentCommand, MarketplaceResponse>
    {
        /// <summary>
        /// Base address of the microservices gateway, read once per handler instance and prefixed
        /// to the validate-payment path in CallValidatePayment.
        /// </summary>
        private readonly string _baseUrl;
        private readonly IServiceClient _serviceClient;
        private readonly IMarketPlaceRepository _marketPlaceRepository;
        private readonly MarketplaceValidatePaymentValidator _validator;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly ILogger<MarketplaceValidatePaymentCommandHandler> _logger;

        public MarketplaceValidatePaymentCommandHandler(
            IServiceClient serviceClient,
            IConfiguration configuration,
            IMarketPlaceRepository marketPlaceRepository,
            MarketplaceValidatePaymentValidator validator,
            ISecurityContextProvider securityContextProvider,
            ILogger<MarketplaceValidatePaymentCommandHandler> logger)
        {
            _logger = logger;
            _validator = validator;
            _serviceClient = serviceClient;
            _marketPlaceRepository = marketPlaceRepository;
            // The configuration key is looked up only here, so a value changed later is not seen
            // by an existing instance.
            _baseUrl = configuration["Microservice_Base_Url"];
            _securityContextProvider = securityContextProvider;
        }

        /// <summary>
        /// The synchronous entry point always throws, so callers must go through HandleAsync.
        /// </summary>
        public MarketplaceResponse Handle(MarketplaceValidatePaymentCommand command)
        {
            throw new NotSupportedException();
        }

        public async Task<MarketplaceResponse> HandleAsync(MarketplaceValidatePaymentCommand command)
        {
            // Writes the whole command as JSON to the log, including every PaymentInfo entry.
            _logger.LogInformation($"{System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType?.FullName} - {System.Reflection.MethodBase.GetCurrentMethod()?.Name} - Time {DateTime.Now} -For Command - {JsonSerializer.Serialize(command)}");
            try
            {
                // Validation runs before any remote call. Each failed rule becomes an
                // ErrorSpecification carrying its property name and message, and all of them are
                // returned together as BadRequest.
                var validation = await _validator.ValidateAsync(command);
                if (!validation.IsValid)
                    return MarketplaceCustomResponse.Build()
                            .WithErrors(validation.Errors.Select(x => new ErrorSpecification { PropertyName = x.PropertyName, ErrorMessage = x.ErrorMessage }).ToArray())
                        .WithStatusCode(HttpStatusCode.BadRequest);

                // Captured once here for the OrganizationId on the queued commands. The helper
                // methods fetch the context again on their own.
                var securityContext = _securityContextProvider.GetSecurityContext();
                // A non-success HTTP status ends the request with a generic error, and no
                // transaction log is written for that case.
                HttpResponseMessage paymentValidate = await CallValidatePayment(command.PaymentInitializeId);

                if (!paymentValidate.IsSuccessStatusCode)
                {
                    return MarketplaceCustomResponse.Build()
                               .WithError("Action has not been performed!")
                           .WithStatusCode(HttpStatusCode.BadRequest);
                }

                var json = await paymentValidate.Content.ReadAsStringAsync();
                // A success status alone is not enough: the body's own StatusCode must be 0. A
                // body that is the JSON literal null deserializes to null, and the property access
                // below then throws into the catch.
                var validatePaymentResponse = JsonSerializer.Deserialize<PaymentServiceResponse>(json);
                _logger.LogInformation("Payment validation response -- " + json);
                if (validatePaymentResponse.StatusCode != 0)
                {
                    // The failed validation is logged with the raw response body before returning.
                    await InsertTransactionLog(command, TransactionStep.PaymentValidate, json, false);
                    return MarketplaceCustomResponse.Build()
                               .WithError("Action has not been performed!")
                           .WithStatusCode(HttpStatusCode.BadRequest);
                }

                // The success log is written before the authorization check, so a logged
                // successful validation can still end in BadRequest.
                await InsertTransactionLog(command, TransactionStep.PaymentValidate, json);

                // The stored detail is looked up by the same payment id. If none comes back, the
                // log line below throws and the catch returns the exception message.
                var paymentDetail = await _marketPlaceRepository.GetPaymaentDetail(command.PaymentInitializeId);


                _logger.LogInformation($"Payment details response -- paymentDetail.IsPaymentAuthorized -- {paymentDetail.IsPaymentAuthorized}");

                if (!paymentDetail.IsPaymentAuthorized)
                {
                    _logger.LogInformation($"{System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType?.FullName} - {System.Reflection.MethodBase.GetCurrentMethod()?.Name} - Time {DateTime.Now} -IsPaymentAuthorized- false");

                    return MarketplaceCustomResponse.Build().WithError("Action has not been performed!")
                        .WithStatusCode(HttpStatusCode.BadRequest);
                }

                // Package ids are taken from PaymentInfo as they are, so a repeated id is passed
                // through repeated.
                IEnumerable<MarketplacePackageDetail> packgaeDetails = await _marketPlaceRepository.GetPackageDetails(command.MarketplaceConfigurationId, command.PaymentInfo.Select(x => x.PackageId));

                // A null or empty result stops the purchase before anything is written.
                if (packgaeDetails == null || !packgaeDetails.Any())
                {
                    return MarketplaceCustomResponse.Build().WithError("Action has not been performed!")
                        .WithStatusCode(HttpStatusCode.BadRequest);
                }

                // One free package rejects the whole request, with an error tied to the IsFree
                // property instead of the generic message.
                if (packgaeDetails.Any(x => x.IsFree))
                {
                    return MarketplaceCustomResponse.Build()
                        .WithErrors(new[] { new ErrorSpecification { PropertyName = "IsFree", ErrorMessage = "Free packages are not allowed" } })
                        .WithStatusCode(HttpStatusCode.BadRequest);
                }

                // The app name is only used to build invoice numbers for the records.
                var appName = await _marketPlaceRepository.GetAppName(command.MarketplaceConfigurationId);

                // Records follow the order of PaymentInfo. Building stops at the first entry whose
                // package or consumption option is not found, so the list can be shorter than
                // PaymentInfo, or even empty.
                var marketplaceConsumptionDetails = MakeMarketplaceConsumptionDetails(command, packgaeDetails, appName, paymentDetail);

                // If the insert reports failure, the request returns BadRequest without writing a
                // transaction log.
                if (!await _marketPlaceRepository.InsertConsumptionDetails(marketplaceConsumptionDetails))
                {
                    return MarketplaceCustomResponse.Build().WithError("Action has not been performed!")
                        .WithStatusCode(HttpStatusCode.BadRequest);
                }

                // These are the ItemIds generated for the new records, not the package ids. The
                // queued commands refer to the records through these ids.
                var planIds = marketplaceConsumptionDetails.Select(x => x.ItemId).ToList();
                // ArcIdentifier holds each package's FeatureId, so this list carries feature ids
                // in record order.
                var packageIds = marketplaceConsumptionDetails.Select(x => x.ArcIdentifier).ToList();
                var updateMarketResponse = await _marketPlaceRepository.UpdateOtherConsumptionDetails(planIds, command.MarketplaceConfigurationId, packageIds, null);

                _logger.LogInformation($"Consumption details response -- {updateMarketResponse}");

                if (!updateMarketResponse)
                {
                    // The boolean result is stored as its JSON text, giving "false" here and
                    // "true" in the success log below.
                    await InsertTransactionLog(command, TransactionStep.UpdateConsumtion, JsonSerializer.Serialize(updateMarketResponse), false);
                    return MarketplaceCustomResponse.Build().WithError("Action has not been performed!")
                        .WithStatusCode(HttpStatusCode.BadRequest);
                }

                await InsertTransactionLog(command, TransactionStep.UpdateConsumtion, JsonSerializer.Serialize(updateMarketResponse));

                _logger.LogInformation("Send to queue to turn on features");
                // Carries the new consumption record ids so the consumer can switch on the
                // purchased features for the caller's organization.
                var turnOnFeatureCommand = new TurnOnFeatureCommand
                {
                    PlanIds = planIds,
                    PaymentInitializeId = command.PaymentInitializeId,
                    OrganizationId = securityContext.OrganizationId
                };
                // All three messages go to the same queue name. Their return values are not used,
                // and the handler does not wait on their outcome before answering.
                _serviceClient.SendToQueue<CommandResponse>("Signature.Business.Marketplace", turnOnFeatureCommand);

                _logger.LogInformation("Send to queue to generate invoice");
                var marketplacePDFCommand = new GeneratePDFCommand
                {
                    PlanIds = planIds,
                    PaymentInitializeId = command.PaymentInitializeId,
                    OrganizationId = securityContext.OrganizationId,                    
                };
                _serviceClient.SendToQueue<CommandResponse>("Signature.Business.Marketplace", marketplacePDFCommand);

                _logger.LogInformation("Send to queue to PaymentComplateForExternalSignupCommandHandler");
                // Built from the command's PaymentInfo, not from the inserted records, so it can
                // list packages for which no record was built.
                var marketPackageIds = new MarketplaceMakePaymentPackageIds()
                {
                    PackageIds = command.PaymentInfo.Select(x => x.PackageId).ToList()
                };
                _serviceClient.SendToQueue<bool>("Signature.Business.Marketplace", marketPackageIds);


                // Success carries no data beyond the status code.
                return MarketplaceCustomResponse.Build()
                    .WithStatusCode(HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, at information level, and the same message
                // is returned to the caller.
                _logger.LogInformation($"{System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType?.FullName} - {System.Reflection.MethodBase.GetCurrentMethod()?.Name} - Time {DateTime.Now} -Error message- {ex.Message}");
                return MarketplaceCustomResponse.Build()
                    .WithError(ex.Message)
                    .WithStatusCode(HttpStatusCode.BadRequest);
            }
        }
        /// <summary>
        /// Builds a log entry with a fresh GUID, the current user and organization, the serialized
        /// command and the raw response text. Success defaults to true, and callers pass false only
        /// for failed steps. Callers ignore the returned string.
        /// </summary>
        private async Task<string> InsertTransactionLog(MarketplaceValidatePaymentCommand command, TransactionStep step, string response, bool success = true)
        {
            var securityContext = _securityContextProvider.GetSecurityContext();
            var marketplaceTransactionLog = new MarketPlaceTransactionLog
            {
                ItemId = Guid.NewGuid().ToString(),
                CreatedBy = securityContext.UserId,
                CreateDate = DateTime.Now,
                TransactionStep = step,
                Command = JsonSerializer.Serialize(command),
                PaymentInitializeId = command.PaymentInitializeId,
                OrganizationId = securityContext.OrganizationId,
                Response = response,
                Success = success
            };

            return await _marketPlaceRepository.InsertMarketPlaceTransactionLog(marketplaceTransactionLog);
        }
        private async Task<HttpResponseMessage> CallValidatePayment(string paymentInitializeId)
        {
            // System.Text.Json keeps member names as written by default, so the body carries the
            // properties paymentVendor and paymentInitializeId with a fixed vendor value.
            var validatePaymentCommand = new
            {
                paymentVendor = "STRIPE",
                paymentInitializeId
            };

            var requestMessage = new HttpRequestMessage()
            {
                RequestUri = new Uri(_baseUrl + "/api/payment-service/PaymentService/PaymentCommand/ValidatePayment"),
                Method = HttpMethod.Post,
                Content = new StringContent(JsonSerializer.Serialize(validatePaymentCommand), Encoding.UTF8, "application/json")
            };

            // The caller's own bearer token is forwarded, so the payment service sees the request
            // under the user's credentials.
            var oauthBearerToken = _securityContextProvider.GetSecurityContext().OauthBearerToken;
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue("bearer", oauthBearerToken);

            return await _serviceClient.SendToHttpAsync(requestMessage);
        }

        private List<MarketplaceConsumptionDetail> MakeMarketplaceConsumptionDetails(
            MarketplaceValidatePaymentCommand command,
            IEnumerable<MarketplacePackageDetail> packageDetails, string appName, CustomPaymentDetail paymentDetail)
        {
            // The capacity is only a hint from the package count. The number of records depends on
            // how many PaymentInfo entries are matched.
            var result = new List<MarketplaceConsumptionDetail>(packageDetails.Count());



            foreach (var package in command.PaymentInfo)
            {
                var consumtionDetail = new ConsumptionDetailParams
                {
                    MarketplaceConfigId = command.MarketplaceConfigurationId,
                    PackageId = package.PackageId,
                    PackageConsumptionId = package.ConsumptionId,
                    PackageDetail = packageDetails.FirstOrDefault(x => x.ItemId == package.PackageId)
                };

                if (consumtionDetail.PackageDetail == null)
                {
                    break;
                }

                // The consumption option is picked from the matched package's own
                // ConsumptionDetails by the entry's ConsumptionId.
                consumtionDetail.ConsumptionDetail = consumtionDetail.PackageDetail.ConsumptionDetails.Where(x => x.ItemId == package.ConsumptionId).FirstOrDefault();

                if (consumtionDetail.ConsumptionDetail == null)
                {
                    break;
                }

                result.Add(MapMarketplaceConsumptionDetail(consumtionDetail, appName, paymentDetail));
            }

            return result;
        }


        /// <summary>
        /// Turns one matched package and consumption option into a record, copying price, duration
        /// and quantity from the option and payment fields from the stored payment detail.
        /// </summary>
        private MarketplaceConsumptionDetail MapMarketplaceConsumptionDetail(
            ConsumptionDetailParams consumtionDetail, string appName, CustomPaymentDetail paymentDetail)
        {

            var itemId = Guid.NewGuid().ToString();
            var currentDate = DateTime.Now;
            var securityContext = _securityContextProvider.GetSecurityContext();
            // Tax is a percentage of the price. For example, price 200 with TaxInPercentage 15
            // gives 15 * 200 / 100 = 30.
            double tax = (consumtionDetail.ConsumptionDetail.TaxInPercentage * consumtionDetail.ConsumptionDetail.Price) / 100d;
            return new MarketplaceConsumptionDetail
            {
                ItemId = itemId,
                CreatedBy = securityContext.UserId,
                CreateDate = DateTime.Now,
                MarketplaceConfigurationId = consumtionDetail.MarketplaceConfigId,
                MarketplacePackageId = consumtionDetail.PackageId,
                MarketplacePackageConsumptionId = consumtionDetail.PackageConsumptionId,
                Name = consumtionDetail.PackageDetail.Name,
                Price = consumtionDetail.ConsumptionDetail.Price,
                TaxInPercentage = consumtionDetail.ConsumptionDetail.TaxInPercentage,
                Tax = tax,
                PackageTenor = consumtionDetail.ConsumptionDetail.ConsumptionDetailsKey,
                IsActive = true,
                StartedOn = currentDate,
                ArcIdentifier = consumtionDetail.PackageDetail.FeatureId,
                ExpiredOn = currentDate.AddDays((double)consumtionDetail.ConsumptionDetail.TimeInDays),
                FeatureDetails = consumtionDetail.ConsumptionDetail.FeatureDetails,
                IsPaymentAuthorized = paymentDetail.IsPaymentAuthorized,
                InvoiceNumber = MarketplaceConstants.GetInvoiceNumber(appName, consumtionDetail.PackageDetail.Name),
                Quantity = consumtionDetail.ConsumptionDetail.Quantity,
                QuantityDescriptionKey = consumtionDetail.ConsumptionDetail.QuantityDescriptionKey,
                Tags = new List<string> { "Is-A-MarketplaceConsumptionDetail" }.ToArray(),
                Language = securityContext.Language,
                OrganizationId = securityContext.OrganizationId,
                TransactionId = paymentDetail.TransactionId,
                PaymentMethod = paymentDetail.PaymentMethod,
                CardNumber = paymentDetail.CardNumber,
                PaymentDetailId = paymentDetail.ItemId,
                IsRecurringAllowed = false,
                RolesAllowedToRead = new[] { "admin", "admin_" + securityContext.OrganizationId , "user_" + securityContext.OrganizationId },
                IdsAllowedToRead = new[] { securityContext.UserId },
                RolesAllowedToUpdate = new[] { "admin", "admin_" + securityContext.OrganizationId },
                IdsAllowedToUpdate = new[] { securityContext.UserId },
                RolesAllowedToDelete = new[] { "admin", "admin_" + securityContext.OrganizationId },
                IdsAllowedToDelete = new[] { securityContext.UserId }
            };
        }
    }
}
