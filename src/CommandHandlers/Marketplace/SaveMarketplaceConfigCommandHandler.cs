/*
 * Creates or updates the marketplace configuration for the app identified by command.ItemId.
 * HandleAsync validates the command and then looks up an existing configuration by ItemId. If one
 * exists, it copies the editable fields onto it. If not, it builds a new entity with creation
 * details, tenant, tag and read role taken from the caller's security context. It then saves,
 * passing isUpdate so the repository knows whether to update or insert.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator.Marketplace;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System.Reflection;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Marketplace
{
    public class SaveMarketplaceConfigCommandHandler : ICommandHandler<SaveMarketplaceConfigCommand, CommandResponse>
    {
        private readonly ILogger<SaveMarketplaceConfigCommandHandler> _logger;
        private readonly IMarketPlaceRepository _marketPlaceRepository;
        private readonly SaveMarketplaceConfigValidator _validator;
        private readonly ISecurityContextProvider _securityContextProvider;

        public SaveMarketplaceConfigCommandHandler(ILogger<SaveMarketplaceConfigCommandHandler> logger,
                                       IMarketPlaceRepository marketPlaceRepository,
                                       SaveMarketplaceConfigValidator validator,
                                       ISecurityContextProvider securityContextProvider)
        {
            _logger = logger;
            _marketPlaceRepository = marketPlaceRepository;
            _validator = validator;
            _securityContextProvider = securityContextProvider;
        }

        /// <summary>
        /// Only HandleAsync is supported, and this method always throws.
        /// </summary>
        public CommandResponse Handle(SaveMarketplaceConfigCommand command)
        {
            throw new NotSupportedException();
        }

        public async Task<CommandResponse> HandleAsync(SaveMarketplaceConfigCommand command)
        {
            _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
            // The security context is read up front but is used only when a new configuration is
            // created.
            var securityContext = _securityContextProvider.GetSecurityContext();
            var validationResult = await _validator.ValidateAsync(command);
            if (!validationResult.IsValid)
            {
                // The validation result is returned inside the response, and the repository is not
                // touched.
                return new CommandResponse(validationResult);
            }

            // ItemId is the sole key. A second save with the same ItemId therefore takes the
            // update branch instead of creating a duplicate.
            var config = await _marketPlaceRepository.GetMarketplaceConfiguration(command.ItemId);
            var isUpdate = config != null;

            // Only the command-supplied fields and LastUpdateDate are overwritten. Creation
            // details, tags, tenant and read roles keep their stored values.
            if (isUpdate)
            {
                config.FeaturedImageLink = command.FeaturedImageLink;
                config.Icon = command.Icon;
                config.AppName = command.AppName;
                config.Description = command.Description;
                config.About = command.About;
                config.DetailImageLinks = command.DetailImageLinks;
                config.FeatureDetailsKey = command.FeatureDetailsKey;
                config.ConsumptionDetailsKey = command.ConsumptionDetailsKey;
                config.LicenseAppName = command.LicenseAppName;
                config.LicenseFeatureId = command.LicenseFeatureId;
                // Local server time is used, matching CreateDate and LastUpdateDate on newly
                // created records.
                config.LastUpdateDate = DateTime.Now;
                config.SubTitle = command.SubTitle;
                config.FeaturesDescription = command.FeaturesDescription;
                config.ProductFeatures = command.ProductFeatures;
                config.IsRegionEnable = command.IsRegionEnable;
                config.FeatureType = command.FeatureType;
                config.AppDetails = command.AppDetails;
            }
            else
            {
                // New records are tagged as marketplace package details and readable by the
                // appuser role. Both the creator and the last updater are set to the current user.
                config = new DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcMarketplace.MarketplaceConfiguration
                {
                    ItemId = command.ItemId,
                    CreatedBy = securityContext.UserId,
                    CreateDate = DateTime.Now,
                    LastUpdateDate = DateTime.Now,
                    LastUpdatedBy = securityContext.UserId,
                    Tags = new[] { "Is-A-MarketplacePackageDetail" },
                    TenantId = securityContext.TenantId,
                    RolesAllowedToRead = new[] { "appuser" },
                    FeaturedImageLink = command.FeaturedImageLink,
                    Icon = command.Icon,
                    AppName = command.AppName,
                    Description = command.Description,
                    About = command.About,
                    DetailImageLinks = command.DetailImageLinks,
                    FeatureDetailsKey = command.FeatureDetailsKey,
                    ConsumptionDetailsKey = command.ConsumptionDetailsKey,
                    LicenseAppName = command.LicenseAppName,
                    LicenseFeatureId = command.LicenseFeatureId,
                    SubTitle = command.SubTitle,
                    FeaturesDescription = command.FeaturesDescription,
                    ProductFeatures = command.ProductFeatures,
                    IsRegionEnable = command.IsRegionEnable,
                    FeatureType = command.FeatureType,
                    AppDetails = command.AppDetails
                };
            }

            // The isUpdate flag must match whether the entity was loaded or newly built, because
            // the repository relies on it to pick update or insert.
            await _marketPlaceRepository.SaveMarketplaceConfiguration(config, isUpdate);
            // A plain CommandResponse means success. Repository exceptions are not caught here and
            // propagate to the caller.
            return new CommandResponse();
        }
    }
}
