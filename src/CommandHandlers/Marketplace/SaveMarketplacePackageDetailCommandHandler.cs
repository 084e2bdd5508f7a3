/*
 * Creates or updates the marketplace package detail identified by the command's ItemId. After
 * validation, the handler loads the stored detail. If one exists, it first compares the stored
 * consumption items with the command's and asks the repository to disable recurring payments for
 * each item that was removed or repriced, then copies the editable fields over. Otherwise it
 * builds a new record owned by the caller's user and tenant. Either way the record is saved with a
 * flag telling the repository whether it is an update.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcMarketplace;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Dalsalix.Blocks.Business.Signature.Services.Validator.Marketplace;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Marketplace
{
    public class SaveMarketplacePackageDetailCommandHandler : ICommandHandler<SaveMarketplacePackageDetailCommand, CommandResponse>
    {
        private readonly ILogger<SaveMarketplacePackageDetailCommandHandler> _logger;
        private readonly IMarketPlaceRepository _marketPlaceRepository;
        private readonly SaveMarketplacePackageDetailValidator _validator;
        private readonly ISecurityContextProvider _securityContextProvider;

        public SaveMarketplacePackageDetailCommandHandler(ILogger<SaveMarketplacePackageDetailCommandHandler> logger,
            IMarketPlaceRepository marketPlaceRepository,
            SaveMarketplacePackageDetailValidator validator,
            ISecurityContextProvider securityContextProvider)
        {
            _logger = logger;
            _marketPlaceRepository = marketPlaceRepository;
            _validator = validator;
            _securityContextProvider = securityContextProvider;
        }

        public CommandResponse Handle(SaveMarketplacePackageDetailCommand command)
        {
            return HandleAsync(command).Result;
        }

        public async Task<CommandResponse> HandleAsync(SaveMarketplacePackageDetailCommand command)
        {
            _logger.LogInformation($"{MethodBase.GetCurrentMethod()?.DeclaringType?.FullName} - {MethodBase.GetCurrentMethod()?.Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
            var securityContext = _securityContextProvider.GetSecurityContext();
            var validationResult = await _validator.ValidateAsync(command);

            // An invalid command returns the validation result and touches no stored data.
            if (!validationResult.IsValid)
            {
                return new CommandResponse(validationResult);
            }

            var packageDetail = await _marketPlaceRepository.GetMarketplacePackageDetail(command.ItemId);

            // A null result means no detail exists for this ItemId, so the create branch runs.
            var isUpdate = packageDetail != null;

            if (isUpdate)
            {
                // Must run before the fields are overwritten: it reads the stored
                // ConsumptionDetails, and after the next line it would compare the command's items
                // with themselves and disable nothing.
                await ComparePackageDetail(packageDetail,command);
                packageDetail.ConsumptionDetails = command.ConsumptionDetails;
                packageDetail.MarketplaceConfigurationId = command.MarketplaceConfigurationId;
                packageDetail.Name = command.Name;
                packageDetail.MetaTags = command.MetaTags;
                // Only the fields set in this branch change; creator, creation date, tenant, tags
                // and read roles keep their stored values.
                packageDetail.LastUpdateDate = DateTime.Now;
                packageDetail.Region = command.Region;
                packageDetail.AppName = command.AppName;
                packageDetail.FeatureId = command.FeatureId;
                packageDetail.MainFeatureId = command.MainFeatureId;
            }
            else
            {
                // Creator, last updater and tenant come from the current security context, and
                // both dates are set to the current time.
                packageDetail = new MarketplacePackageDetail
                {
                    ItemId = command.ItemId,
                    CreatedBy = securityContext.UserId,
                    CreateDate = DateTime.Now,
                    LastUpdateDate = DateTime.Now,
                    LastUpdatedBy = securityContext.UserId,
                    Tags = new[] { "Is-A-MarketplacePackageDetail" },
                    TenantId = securityContext.TenantId,
                    RolesAllowedToRead = new[] { "appuser" },
                    ConsumptionDetails = command.ConsumptionDetails,
                    MarketplaceConfigurationId = command.MarketplaceConfigurationId,
                    Name = command.Name,
                    MetaTags = command.MetaTags,
                    Region = command.Region,
                    AppName = command.AppName,
                    FeatureId = command.FeatureId,
                    MainFeatureId = command.MainFeatureId
                };

            }

            // isUpdate lets the repository choose between updating the existing record and
            // inserting the new one.
            await _marketPlaceRepository.SaveMarketplacePackageDetail(packageDetail, isUpdate);

            return new CommandResponse();
        }

        /// <summary>
        /// Walks only the stored consumption items, so items that appear only in the new detail
        /// trigger nothing.
        /// </summary>
        private async Task ComparePackageDetail(MarketplacePackageDetail oldPackageDetail,
            MarketplacePackageDetail newPackageDetail)
        {
            foreach (var oldConsumption in oldPackageDetail.ConsumptionDetails)
            {
              var newConsumption= newPackageDetail.ConsumptionDetails.Find(x => x.ItemId == oldConsumption.ItemId);
              // For example, stored items A at price 10 and B at 5, set against new A at 10 with
              // the same tax and B at 6, disable only B; dropping A from the new list entirely
              // would disable A as well.
              if (newConsumption == null ||oldConsumption.Price != newConsumption.Price ||
                  oldConsumption.TaxInPercentage != newConsumption.TaxInPercentage)
              {
                  await _marketPlaceRepository.DisableRecurringPayment(oldPackageDetail.MarketplaceConfigurationId,
                      oldPackageDetail.ItemId, oldConsumption.ItemId);
              }
            }
        }
    }
}
