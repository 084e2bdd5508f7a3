/*
 * Rejects a delete request unless ConfigId is present and the marketplace repository returns a
 * configuration for it.
 */
using FluentValidation;
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator.Marketplace;

public class DeleteMarketplaceConfigValidator : AbstractValidator<DeleteMarketplaceConfigCommand>
{
    private readonly ILogger<DeleteMarketplaceConfigValidator> _logger;
    private readonly IMarketPlaceRepository _repository;
    public DeleteMarketplaceConfigValidator(ILogger<DeleteMarketplaceConfigValidator> logger, IMarketPlaceRepository repository)
	{
        _logger = logger;
        _repository = repository;
        // The existence check follows the null and empty checks in one chain, and its message is
        // the one reported when the repository finds nothing.
        RuleFor(x => x.ConfigId).NotNull().NotEmpty()
            .MustAsync(CheckIsConfigExist).WithMessage("Config id is not found");
    }


    private async Task<bool> CheckIsConfigExist(string id, CancellationToken cancellationToken)
    {
        // Any non-null configuration counts as existing; its content is not examined.
        return await _repository.GetMarketplaceConfiguration(id) != null;
    }
}
