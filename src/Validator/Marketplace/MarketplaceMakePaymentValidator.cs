/*
 * Validates a make-payment command with synchronous presence checks plus an asynchronous
 * repository lookup that confirms the marketplace configuration exists. Each payment entry is
 * handed to the injected package validator, and the remember-card flag must be supplied.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator.Marketplace
{
    public class MarketplaceMakePaymentValidator : AbstractValidator<MarketplaceMakePaymentCommand>
    {
        private readonly IMarketPlaceRepository _repository;
        public MarketplaceMakePaymentValidator(IMarketPlaceRepository repository, MarketplaceMakePaymentPackageValidator marketplaceMakePaymentPackageValidator)
        {
            _repository = repository;
            RuleFor(x => x.MarketplaceConfigurationId).NotNull().NotEmpty().MustAsync(IsExist).WithMessage("MarketplaceConfigurationId is not found");
            // Each PaymentInfo element must itself be non-null and non-empty, and is then checked
            // for package and consumption ids by the injected validator.
            RuleForEach(x => x.PaymentInfo).NotNull().NotEmpty().SetValidator(marketplaceMakePaymentPackageValidator!);
            RuleFor(x => x.RememberCard).NotNull();
        }
        /// <summary>
        /// Returns the repository's answer unchanged: true lets the rule pass, and false produces
        /// the not-found message.
        /// </summary>
        private async Task<bool> IsExist(string configId, CancellationToken cancelationToken)
        {
            return await _repository.IsMarketplaceConfigurationExist(configId);
        }
    }
}
