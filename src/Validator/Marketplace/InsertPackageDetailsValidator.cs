/*
 * Rejects an insert-package-details command unless its region, period, main feature id,
 * marketplace configuration id and package details are all present and non-empty. Each rule is
 * independent and reports its own error.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator.Marketplace
{
    public class InsertPackageDetailsValidator : AbstractValidator<InsertPackageDetailsCommand>
    {
        public InsertPackageDetailsValidator()
        {
            RuleFor(x => x.Region).NotNull().NotEmpty();
            RuleFor(x => x.Period).NotNull().NotEmpty();
            RuleFor(x => x.MainFeatureId).NotNull().NotEmpty();
            RuleFor(x => x.MarketplaceConfigurationId).NotNull().NotEmpty();
            RuleFor(x => x.PackageDetails).NotNull().NotEmpty();
        }

    }

}
