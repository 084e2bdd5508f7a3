/*
 * Checks one payment entry, which pairs a package id with a consumption id; both must be present
 * and non-empty. Both payment validators reuse it for every entry in their lists.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator.Marketplace
{
    public class MarketplaceMakePaymentPackageValidator : AbstractValidator<MarketplaceMakePaymentPackage>
    {
        public MarketplaceMakePaymentPackageValidator()
        {
            RuleFor(x => x.PackageId).NotNull().NotEmpty();
            RuleFor(x => x.ConsumptionId).NotNull().NotEmpty();
        }
    }
}
