/*
 * Requires both MainFeatureId and Name to be non-null and non-empty, each reported separately with
 * the default FluentValidation messages.
 */
using FluentValidation;
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator.Marketplace;

public class GetMarketplacePackageDetailsValidator : AbstractValidator<GetMarketplacePackageDetailsCommand>
{
    public GetMarketplacePackageDetailsValidator()
    {
        RuleFor(x => x.MainFeatureId).NotNull().NotEmpty();
        RuleFor(x => x.Name).NotNull().NotEmpty();
    }
}
