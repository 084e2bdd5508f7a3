/*
 * Validates a payment-validation command much like the make-payment check, but it also requires a
 * payment initialization id and does not read a remember-card flag. The configuration id is
 * confirmed against the repository.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator.Marketplace
{
    public class MarketplaceValidatePaymentValidator : AbstractValidator<MarketplaceValidatePaymentCommand>
    {
        private readonly IMarketPlaceRepository _repository;
        public MarketplaceValidatePaymentValidator(IMarketPlaceRepository repository, MarketplaceMakePaymentPackageValidator marketplaceMakePaymentPackageValidator)
        {
            _repository = repository;
            RuleFor(x => x.PaymentInitializeId).NotNull().NotEmpty();
            RuleFor(x => x.MarketplaceConfigurationId).NotNull().NotEmpty().MustAsync(IsExist).WithMessage("MarketplaceConfigurationId is not found");
            // Every PaymentInfo element goes through the shared package validator, so both payment
            // commands enforce the same per-entry rules.
            RuleForEach(x => x.PaymentInfo).NotNull().NotEmpty().SetValidator(marketplaceMakePaymentPackageValidator!);
        }

        /// <summary>
        /// The cancellation token is accepted to fit the MustAsync signature; the repository call
        /// takes only the id.
        /// </summary>
        private async Task<bool> IsExist(string configId, CancellationToken cancelationToken)
        {
            return await _repository.IsMarketplaceConfigurationExist(configId);
        }
    }
}
