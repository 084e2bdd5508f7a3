/*
 * Creates marketplace package definitions from a command. HandleAsync logs and validates the
 * command; on success InsertMarketplacePackageDetails builds one package entity per requested
 * entry, each with one consumption detail and one feature detail, and stores them all in one
 * repository call. The caller's security context supplies creator, tenant and organization, and
 * the command's Period picks the duration in days. The tax percentage is resolved once from the
 * existing Unit package of the same main feature. The generated package ids are returned in entry
 * order.
 */
using FluentValidation;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Utilities.Marketplace;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcMarketplace;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Marketplace
{
    public class InsertPackageDetailsCommandHandler : ICommandHandler<InsertPackageDetailsCommand, InsertPackageDetailsResponse>
    {
        private readonly ILogger<InsertPackageDetailsCommandHandler> _logger;
        private readonly IMarketPlaceRepository _marketPlaceRepository;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly IValidator<InsertPackageDetailsCommand> _validator;
        /// <summary>
        /// Maps a Period key to a number of days. The dictionary uses the default case-sensitive
        /// comparer, so a key such as monthly or Weekly is not found.
        /// </summary>
        readonly Dictionary<string, int> keyValuePairsTime = new()
        {
            { "Monthly", 30 },
            { "Yearly", 365}
        };

        public InsertPackageDetailsCommandHandler(ILogger<InsertPackageDetailsCommandHandler> logger, IMarketPlaceRepository marketplaceRepo, ISecurityContextProvider securityContextProvider, IValidator<InsertPackageDetailsCommand> validator)
        {
            _logger = logger;
            _marketPlaceRepository = marketplaceRepo;
            _securityContextProvider = securityContextProvider;
            _validator = validator;
        }

        public async Task<InsertPackageDetailsResponse> HandleAsync(InsertPackageDetailsCommand command)
        {
            _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");

            var validationResult = _validator.Validate(command);
            if (!validationResult.IsValid)
            {
                // On validation failure nothing is inserted; the response is built from the
                // validation result.
                return new InsertPackageDetailsResponse(validationResult);
            }

            var packageIds = await InsertMarketplacePackageDetails(command);
            return new InsertPackageDetailsResponse
            {
                PackageIds = packageIds
            };

        }
        /// <summary>
        /// Does no validation of its own; HandleAsync validates the command before calling it.
        /// </summary>
        public async Task<List<string>> InsertMarketplacePackageDetails(InsertPackageDetailsCommand command)
        {
            var payloads = new List<MarketplacePackageDetail>();
            SecurityContext context = _securityContextProvider.GetSecurityContext();
            // When Period is not in the map, TryGetValue leaves period at 0, which gives
            // TimeInDays 0 and TimeInDaysKey "0 days". A null Period makes TryGetValue throw
            // ArgumentNullException.
            keyValuePairsTime.TryGetValue(command.Period, out var period);

            // The existing package named Unit for the same main feature is fetched only to derive
            // the tax rate. 7.7 is passed in as the starting value, and the rate used is whatever
            // ResolveTaxRate returns.
            var cp = await _marketPlaceRepository.GetMarketplacePackageDetails(command.MainFeatureId, "Unit");
            double taxRate = 7.7;
            taxRate = TaxUtility.ResolveTaxRate(cp, taxRate);

            // Every entry shares the same tax rate, period, region and configuration id. Only
            // feature, name, quantity, price and feature detail key vary per entry.
            foreach (var packageDetail in command.PackageDetails)
            {
                // Blank names become Custom. QuantityDescriptionKey puts the quantity first, so
                // Quentity 5 with key Users gives "5 Users". The feature detail Value is the
                // quantity as text.
                payloads.Add(new MarketplacePackageDetail
                {
                    ItemId = Guid.NewGuid().ToString(),
                    CreatedBy = context.UserId,
                    CreateDate = DateTime.Now,
                    LastUpdateDate = DateTime.Now,
                    LastUpdatedBy = context.UserId,
                    Tags = new[] { "Is-A-MarketplacePackageDetail" },
                    TenantId = context.TenantId,
                    RolesAllowedToRead = new[] { "appuser" },
                    OrganizationId = context.OrganizationId,
                    Region = command.Region,
                    AppName = packageDetail.FeatureName,
                    MainFeatureId = command.MainFeatureId,
                    FeatureId = packageDetail.FeatureId,
                    MarketplaceConfigurationId = command.MarketplaceConfigurationId,
                    Name = string.IsNullOrWhiteSpace(packageDetail.Name) ? "Custom" : packageDetail.Name,
                    ConsumptionDetails = new List<ConsumptionDetail>
                    {
                        new ConsumptionDetail
                        {
                            // The package, its consumption detail and its feature detail each get
                            // their own GUID.
                            ItemId = Guid.NewGuid().ToString(),
                            ConsumptionDetailsKey = command.Period,
                            TimeInDays =period,
                            TimeInDaysKey = period + " days",
                            Quantity = packageDetail.Quentity,
                            QuantityDescriptionKey = packageDetail.Quentity + " " + packageDetail.QuantityDescriptionKey,
                            Price = packageDetail.Price,
                            TaxInPercentage = taxRate,
                            FeatureDetails = new List<FeatureDetail>
                            {
                                new FeatureDetail
                                {
                                    ItemId = Guid.NewGuid().ToString(),
                                    FeatureDetailKey = packageDetail.FeatureDetailKey,
                                    Value = packageDetail.Quentity.ToString()
                                }
                            }
                        }
                    }
                });
            }

            // All payloads go to the repository in one call. The ids returned come from the
            // payloads built here, in command order.
            await _marketPlaceRepository.InsertPackageDetails(payloads);
            return payloads.Select(x => x.ItemId).ToList();
        }
    }
}
