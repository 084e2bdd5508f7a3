/*
 * Grants an organization its free marketplace packages. HandleAsync checks the command's own
 * Validate string; Process then loads the free package definitions, turns each into a zero-priced
 * consumption record, stores them in one repository call, and queues a TurnOnFeatureCommand
 * listing the new record ids. Each step signals failure with a null list or false, and the caller
 * above converts it, so the outcome is either a response with no errors or one with a single error
 * string. Having no free packages configured counts as success and queues nothing.
 */
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcMarketplace;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Marketplace
{
    public class InsertMarketplaceFreePackageCommandHandler : ICommandHandler<InsertMarketplaceFreePackageCommand, InsertMarketplaceFreePackageResponse>
    {
        private readonly IServiceClient _serviceClient;
        private readonly ILogger<InsertMarketplaceFreePackageCommandHandler> _logger;
        private readonly IMarketPlaceRepository _marketPlaceRepository;
        private readonly ISecurityContextProvider _securityContextProvider;

        public InsertMarketplaceFreePackageCommandHandler(IServiceClient serviceClient, ILogger<InsertMarketplaceFreePackageCommandHandler> logger, IMarketPlaceRepository marketPlaceRepository, ISecurityContextProvider securityContextProvider)
        {
            _serviceClient = serviceClient;
            _logger = logger;
            _marketPlaceRepository = marketPlaceRepository;
            _securityContextProvider = securityContextProvider;
        }

        public async Task<InsertMarketplaceFreePackageResponse> HandleAsync(InsertMarketplaceFreePackageCommand command)
        {
            // Validate returns a message string rather than a result object; null, empty or
            // whitespace means the command passed.
            var errors = command.Validate();

            if (!string.IsNullOrWhiteSpace(errors))
            {
                _logger.LogError($"Error Message: {errors}");

                return new InsertMarketplaceFreePackageResponse
                {
                    Errors = new[] { errors }
                };
            }

            var processResult = await Process(command);
            _logger.LogInformation($"Process result: {processResult}");
            // On success the response has no Errors set; only a false from Process adds the
            // generic failure message.
            return !processResult
                ? new InsertMarketplaceFreePackageResponse { Errors = new[] { "Failed to process free package" } }
                : new InsertMarketplaceFreePackageResponse();
        }

        /// <summary>
        /// Returns true when there is nothing to grant, or when the records were stored and the
        /// queue message was handed off. Returns false only when building or inserting the
        /// consumption records did not succeed.
        /// </summary>
        private async Task<bool> Process(InsertMarketplaceFreePackageCommand command)
        {
            var packageDetails = await _marketPlaceRepository.GetFreePackageDetails();
            if (packageDetails == null || !packageDetails.Any())
            {
                return true;
            }

            var consumptionDetails = await InsertConsumptionDetails(packageDetails, command);

            if (consumptionDetails == null)
            {
                return false;
            }

            _logger.LogInformation("Sending to TurnOnFeatureCommand");
             // The ids of the inserted consumption records go out as PlanIds. The user email is
             // awaited inside the initializer, so the repository lookup finishes before
             // SendToQueue is called.
             _serviceClient.SendToQueue<CommandResponse>("Signature.Business.Marketplace", new TurnOnFeatureCommand()
             {
                 PlanIds = consumptionDetails,
                 OrganizationId = command.OrganizationId,
                 UserName = await _marketPlaceRepository.GetUserEmail(command.UserId)
             });

            return true;
        }

        /// <summary>
        /// Returns the generated ItemIds of the stored records. Returns null when mapping threw,
        /// when no records were produced, or when the repository insert reported false.
        /// </summary>
        private async Task<List<string>> InsertConsumptionDetails(List<MarketplacePackageDetail> packageDetails,
            InsertMarketplaceFreePackageCommand command)
        {
            var marketplaceConsumptionDetails = MakeMarketplaceConsumptionDetails(packageDetails, command);
            if (marketplaceConsumptionDetails != null && marketplaceConsumptionDetails.Count>0)
            {
                var insertConsumptionDetailsResult = await _marketPlaceRepository.InsertConsumptionDetails(marketplaceConsumptionDetails);
                _logger.LogInformation("InsertConsumptionDetails result: " + JsonSerializer.Serialize(insertConsumptionDetailsResult));
                return !insertConsumptionDetailsResult
                    ? null
                    : marketplaceConsumptionDetails.Select(x => x.ItemId).ToList();
            }

            return null;
        }

        private List<MarketplaceConsumptionDetail> MakeMarketplaceConsumptionDetails(
            List<MarketplacePackageDetail> packageDetails, InsertMarketplaceFreePackageCommand command)
        {
            try
            {
                // The list is presized to the package count; one record is produced per package,
                // in the same order.
                var marketplaceConsumptionDetails = new List<MarketplaceConsumptionDetail>(packageDetails.Count());
                foreach (var package in packageDetails)
                {
                    marketplaceConsumptionDetails.Add(MapMarketplaceConsumptionDetail(package, command));
                }
                return marketplaceConsumptionDetails;
            }
            catch (Exception ex)
            {
                // A failure while mapping any single package discards the whole batch. The null
                // return makes InsertConsumptionDetails return null and Process return false.
                _logger.LogError($"Error Message: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Builds an unpaid, active consumption record from the package's first consumption detail,
        /// falling back to fixed defaults when there is none.
        /// </summary>
        private MarketplaceConsumptionDetail MapMarketplaceConsumptionDetail(MarketplacePackageDetail package,
            InsertMarketplaceFreePackageCommand command)
        {
            // A fresh GUID string becomes the record id, which later travels in the queue message
            // as a plan id.
            var nextMarketplaceConsumptionDetailId = Guid.NewGuid().ToString();
            var today = DateTime.Now;
            // Only the first consumption detail is used; the null-conditional access lets a
            // package with no details still map, using the defaults below.
            var firstPrice = package?.ConsumptionDetails?.FirstOrDefault();
            // Price, tax and tax percentage are set to zero whatever the package lists. Without a
            // first detail the tenor is Monthly, the quantity is 10, and expiry is 30 days after
            // the start. A detail with TimeInDays 365 instead expires 365 days after today. Read
            // access goes to admin plus the organization's admin and user roles; update and delete
            // go only to admin roles, and the user id gets all three.
            return new MarketplaceConsumptionDetail
            {
                ItemId = nextMarketplaceConsumptionDetailId,
                CreatedBy = command.UserId,
                CreateDate = DateTime.Now,
                MarketplaceConsumptionSummaryId = string.Empty,
                MarketplaceConfigurationId = package.MarketplaceConfigurationId,
                MarketplacePackageId = package.ItemId,
                MarketplacePackageConsumptionId = firstPrice?.ItemId ?? string.Empty,
                Name = package.Name,
                Price = 0,
                TaxInPercentage = 0,
                Tax = 0,
                PackageTenor = firstPrice?.ConsumptionDetailsKey ?? "Monthly", //Monthly or Yearly
                IsActive = true,
                ArcIdentifier = package.FeatureId,
                StartedOn = today,
                ExpiredOn = today.AddDays(firstPrice?.TimeInDays ?? 30),
                FeatureDetails = firstPrice?.FeatureDetails ?? new List<FeatureDetail>(),
                IsPaymentAuthorized = false,
                InvoiceNumber = string.Empty,
                Quantity = firstPrice?.Quantity ?? 10,
                QuantityDescriptionKey = firstPrice?.QuantityDescriptionKey ?? "10",
                Tags = new List<string> { "Is-A-MarketplaceConsumptionDetail" }.ToArray(),
                Language = "en-US",
                OrganizationId = command.OrganizationId,
                RolesAllowedToRead = new[]
                {
                    "admin",
                    $"admin_{command.OrganizationId}",
                    $"user_{command.OrganizationId}"
                },
                IdsAllowedToRead = new[] { command.UserId },
                RolesAllowedToUpdate = new[] { "admin", $"admin_{command.OrganizationId}" },
                IdsAllowedToUpdate = new[] { command.UserId },
                RolesAllowedToDelete = new[] { "admin", $"admin_{command.OrganizationId}" },
                IdsAllowedToDelete = new[] { command.UserId }
            };
        }

    }
}
