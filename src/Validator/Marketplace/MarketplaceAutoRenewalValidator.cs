/*
 * Checks a marketplace auto-renewal command: the item id must be present and non-empty, and the
 * auto-renewal flag must be supplied.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator.Marketplace
{
    public class MarketplaceAutoRenewalValidator : AbstractValidator<MarketplaceAutoRenewalCommand>
    {
        public MarketplaceAutoRenewalValidator()
        {
            RuleFor(x => x.ItemId).NotNull().NotEmpty();
            RuleFor(x => x.IsAutoRenwalActive).NotNull();
        }
    }
}
