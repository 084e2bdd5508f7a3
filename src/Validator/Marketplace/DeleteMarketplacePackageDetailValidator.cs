/*
 * Rejects a package-detail delete request unless PackageId is present and the marketplace
 * repository returns a package detail for that id.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator.Marketplace;

public class DeleteMarketplacePackageDetailValidator : AbstractValidator<DeleteMarketplacePackageDetailCommand>
{

    private readonly IMarketPlaceRepository _marketPlaceRepository;

    public DeleteMarketplacePackageDetailValidator(IMarketPlaceRepository marketPlaceRepository)
    {
        _marketPlaceRepository = marketPlaceRepository;

        RuleFor(x => x.PackageId).NotNull().NotEmpty()
            .MustAsync(CheckIsPackageExist).WithMessage("Package id is not found");
    }
    private async Task<bool> CheckIsPackageExist(string id, CancellationToken cancellationToken)
    {
        // Only existence is checked: any non-null package detail passes, whatever it holds, and a
        // null result yields the "Package id is not found" message.
        return await _marketPlaceRepository.GetMarketplacePackageDetail(id) != null;
    }
}
