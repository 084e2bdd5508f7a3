/*
 * Validates a package detail save command: item id and name must be present, the referenced
 * marketplace configuration must exist in the repository, and each consumption detail is checked
 * by its own validator. The repository-backed check is asynchronous, so the validator has to be
 * run with ValidateAsync.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator.Marketplace
{
    public class SaveMarketplacePackageDetailValidator : AbstractValidator<SaveMarketplacePackageDetailCommand>
    {
        private readonly IMarketPlaceRepository _repository;

        public SaveMarketplacePackageDetailValidator(IMarketPlaceRepository repository)
        {
            _repository = repository;
            RuleFor(x => x.ItemId).NotNull().NotEmpty();

            RuleFor(x => x.MarketplaceConfigurationId).NotNull().NotEmpty().MustAsync(CheckConfig)
                .WithMessage("MarketplaceConfigurationId not exist");

            RuleFor(x => x.Name).NotNull().NotEmpty();
            // The When guard skips per-item validation for a null or empty list, so neither case
            // produces an error.
            RuleForEach(x => x.ConsumptionDetails).SetValidator(new MarketplacePackageConsumptionDetailValidator())
                .When(x => x.ConsumptionDetails != null && x.ConsumptionDetails.Count > 0);
        }


        /// <summary>
        /// Returns true only when the repository returns a non-null configuration for the given id.
        /// </summary>
        private async Task<bool> CheckConfig(string configId, CancellationToken cancellationToken)
        {
            var config = await _repository.GetMarketplaceConfiguration(configId);
            return config != null;
        }
    }
}
