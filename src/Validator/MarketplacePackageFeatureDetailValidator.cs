/*
 * Checks a single package feature entry, and is run for each element by the consumption detail
 * validator. It requires an item id, a key and a value.
 */
using FluentValidation;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcMarketplace;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class MarketplacePackageFeatureDetailValidator : AbstractValidator<FeatureDetail>
    {
        public MarketplacePackageFeatureDetailValidator()
        {
            RuleFor(x => x.ItemId).NotNull().NotEmpty();
            RuleFor(x => x.FeatureDetailKey).NotNull().NotEmpty();
            RuleFor(x => x.Value).NotNull().NotEmpty();
        }
    }
}
