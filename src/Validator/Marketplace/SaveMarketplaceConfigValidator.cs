/*
 * Requires nine fields of a marketplace configuration save command to be present, using
 * FluentValidation rules registered in the constructor.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;


namespace Dalsalix.Blocks.Business.Signature.Services.Validator.Marketplace
{
    public class SaveMarketplaceConfigValidator : AbstractValidator<SaveMarketplaceConfigCommand>
    {
        public SaveMarketplaceConfigValidator()
        {
            // NotEmpty already rejects null, so with the default cascade a null value reports both
            // a NotNull and a NotEmpty failure.
            RuleFor(x => x.AppName).NotNull().NotEmpty();
            RuleFor(x => x.FeaturedImageLink).NotNull().NotEmpty();
            RuleFor(x => x.Icon).NotNull().NotEmpty();
            RuleFor(x => x.Description).NotNull().NotEmpty();
            RuleFor(x => x.About).NotNull().NotEmpty();
            RuleFor(x => x.FeatureDetailsKey).NotNull().NotEmpty();
            RuleFor(x => x.ConsumptionDetailsKey).NotNull().NotEmpty();
            RuleFor(x => x.LicenseAppName).NotNull().NotEmpty();
            RuleFor(x => x.LicenseFeatureId).NotNull().NotEmpty();

        }


    }

}
