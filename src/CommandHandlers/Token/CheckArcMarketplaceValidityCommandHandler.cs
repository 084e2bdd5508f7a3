/*
 * Checks that the caller's organization has a usable marketplace package and, if no consumption
 * record is found, makes a payment for it. HandleAsync reads the organization id from the security
 * context and takes the first subscription returned for it. It resolves that subscription's
 * product name to a marketplace app id, and its plan and billing period to a package detail. If a
 * summary id and an existing consumption detail are both found, it returns an empty successful
 * response; otherwise it submits a MarketplaceMakePaymentCommand through the shared command
 * handler and returns that command's data. Each failed lookup returns its own error message.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Token;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Token;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcMarketplace;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Token
{
    public class CheckArcMarketplaceValidityCommandHandler : ICommandHandler<CheckArcMarketplaceValidityCommand, TokenCustomResponse>
    {
        /// <summary>
        /// Dispatches the payment command through SubmitAsync and hands back its
        /// MarketplaceResponse.
        /// </summary>
        private readonly CommandHandler _commandHandler;
        private readonly IArcBusinessRepository _arcBusinessRepository;
        private readonly IMarketPlaceRepository _marketPlaceRepository;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly ILogger<CheckArcMarketplaceValidityCommandHandler> _logger;
        public CheckArcMarketplaceValidityCommandHandler(
          CommandHandler commandHandler,
          IArcBusinessRepository arcBusinessRepository,
          IMarketPlaceRepository marketPlaceRepository,
          ISecurityContextProvider securityContextProvider,
          ILogger<CheckArcMarketplaceValidityCommandHandler> logger)
        {
            _logger = logger;
            _commandHandler = commandHandler;
            _arcBusinessRepository = arcBusinessRepository;
            _marketPlaceRepository = marketPlaceRepository;
            _securityContextProvider = securityContextProvider;
        }

        public TokenCustomResponse Handle(CheckArcMarketplaceValidityCommand command)
        {
            return HandleAsync(command).GetAwaiter().GetResult();
        }

        public async Task<TokenCustomResponse> HandleAsync(CheckArcMarketplaceValidityCommand command)
        {
            _logger.LogInformation(MethodBase.GetCurrentMethod().DeclaringType.FullName + " - " + MethodBase.GetCurrentMethod().Name + " " +
        $"- Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
            var securityContext = _securityContextProvider.GetSecurityContext();
            var ralnoVoSubscriptions = await _arcBusinessRepository.GetRalnovoMarketplacesSubscriptionByOrgId(securityContext.OrganizationId);
            // Null and empty lists are treated alike; when several subscriptions exist, only index
            // 0 is used below.
            if (ralnoVoSubscriptions == null || ralnoVoSubscriptions.Count == 0)
                return CustomTokenResponse.Build().WithError("No action found!");

            var marketplaceAppId = await _marketPlaceRepository.GetMarketplaceAppIdByName(ralnoVoSubscriptions[0].ProductName);
            if (marketplaceAppId == null)
                return CustomTokenResponse.Build().WithError("No arc package found!");

            var packageDetail = await _marketPlaceRepository.GetMarketplacePackageDetail(marketplaceAppId, ralnoVoSubscriptions[0].PlanName, ralnoVoSubscriptions[0].BillingPeriod);
            if (packageDetail == null)
                return CustomTokenResponse.Build().WithError("No arc package detail found!");

            // Without a summary id the consumption check is skipped and the payment goes ahead.
            var summaryId = await _marketPlaceRepository.GetSummaryIdByOrgId(securityContext.OrganizationId);
            if (summaryId != null)
            {
                // Only the package's first consumption detail is used, both here and in the
                // payment, so the check and the payment name the same consumption item.
                var consumptionDetailsParam = new ConsumptionDetailParams()
                {
                    MarketplaceConfigId = packageDetail.MarketplaceConfigurationId,
                    PackageConsumptionId = packageDetail.ConsumptionDetails[0].ItemId,
                    PackageId = packageDetail.ItemId
                };
                var consumptionDetail = await _marketPlaceRepository.GetMarketplaceConsumptionDetail(consumptionDetailsParam);
                // A found consumption detail ends the flow without paying; the response carries
                // neither an error nor a result.
                if (consumptionDetail != null)
                    return CustomTokenResponse.Build();
            }

            // The payment covers exactly one package and has RememberCard set to true.
            var command1 = new MarketplaceMakePaymentCommand
            {
                MarketplaceConfigurationId = packageDetail.MarketplaceConfigurationId,
                PaymentInfo = new System.Collections.Generic.List<MarketplaceMakePaymentPackage> {
                    new MarketplaceMakePaymentPackage{
                        ConsumptionId = packageDetail.ConsumptionDetails[0].ItemId,
                        PackageId = packageDetail.ItemId
                } },
                RememberCard = true
            };
            var arcResponse = await _commandHandler
                .SubmitAsync<MarketplaceMakePaymentCommand, MarketplaceResponse>(command1);
            // Any non-zero StatusCode becomes a generic error, and the inner response's details
            // are not passed on.
            if (arcResponse.StatusCode != 0)
                return CustomTokenResponse.Build().WithError("Something wents wrong!");

            return CustomTokenResponse.Build().WithResult(arcResponse.Data);
        }
    }
}
