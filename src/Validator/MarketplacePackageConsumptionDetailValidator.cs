/*
 * Validates one marketplace package consumption entry. Its own item and time-in-days fields are
 * checked directly. Any attached feature details are passed one by one to
 * MarketplacePackageFeatureDetailValidator.
 */
using FluentValidation;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcMarketplace;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class MarketplacePackageConsumptionDetailValidator : AbstractValidator<ConsumptionDetail>
    {
        public MarketplacePackageConsumptionDetailValidator()
        {
            RuleFor(x => x.ItemId).NotNull().NotEmpty();
            RuleFor(x => x.ConsumptionDetailsKey).NotNull().NotEmpty();
            RuleFor(x => x.TimeInDays).NotNull().NotEmpty();
            RuleFor(x => x.TimeInDaysKey).NotNull().NotEmpty();
            // A null or empty FeatureDetails list passes, because the nested rules are skipped.
            When(x => x.FeatureDetails != null && x.FeatureDetails.Count > 0, () =>
            {
                // Each element is checked on its own, and failures carry an indexed name such as
                // FeatureDetails[0].Value.
                RuleForEach(x => x.FeatureDetails).SetValidator(new MarketplacePackageFeatureDetailValidator());

            });
        }
    }
}
