/*
 * Accepts a package request only when its configuration, consumption and package ids are filled
 * in, and the data context's app, sender, organization, package name and tenor are filled in too.
 * It also requires that no earlier request exists for the same three ids. That duplicate check
 * uses three fields at once, so it runs against the whole command rather than a single property.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator.Marketplace
{
    public class RequestMarketplacePackageValidator : AbstractValidator<RequestMarketplacePackageCommand>
    {
        private readonly IMarketPlaceRepository _marketPlaceRepository;
        public RequestMarketplacePackageValidator(IMarketPlaceRepository marketPlaceRepository)
        {
            _marketPlaceRepository = marketPlaceRepository;
            RuleFor(x => x.MarketplaceConfigurationId).NotNull().NotEmpty();
            RuleFor(x => x.MarketplacePackageConsumptionId).NotNull().NotEmpty();
            RuleFor(x => x.MarketplacePackageId).NotNull().NotEmpty();
            RuleFor(x => x.DataContext.AppName).NotNull().NotEmpty();
            RuleFor(x => x.DataContext.SenderName).NotNull().NotEmpty();
            RuleFor(x => x.DataContext.OrgName).NotNull().NotEmpty();
            RuleFor(x => x.DataContext.PackageName).NotNull().NotEmpty();
            RuleFor(x => x.DataContext.Tenor).NotNull().NotEmpty();

            // Because the rule targets the whole command, its error belongs to the command as a
            // whole and not to one field.
            RuleFor(x => x).MustAsync(IsAlreadyExisted).WithMessage("Alreday Requested!");

        }

        private async Task<bool> IsAlreadyExisted(RequestMarketplacePackageCommand command,CancellationToken cancellationToken)
        {
            // Negates the repository result: an existing request makes this false, which fails the
            // rule with the already-requested message, and no match returns true.
            return !(await _marketPlaceRepository.IsMarketplaceRequestExist(command.MarketplaceConfigurationId, command.MarketplacePackageId, command.MarketplacePackageConsumptionId));
        }
    }
}
