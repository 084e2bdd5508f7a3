/*
 * Validates an entity-share command. The entity name, item ids and organization share details must
 * be present and non-empty. The repository must also allow sharing with every listed organization.
 */
using FluentValidation;
using Newtonsoft.Json;
using Dalsalix.Arc.Entities.ArcShareService;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
namespace Dalsalix.Blocks.Business.Signature.Services.Validator;

public class EntityShareCommandValidator
    : AbstractValidator<EntityShareCommand>
{
    IArcBusinessRepository _repo;
    public EntityShareCommandValidator(IArcBusinessRepository repo)
    {
        _repo = repo;

        RuleFor(x => x).NotNull();
        RuleFor(x => x.EntityName).NotNull().NotEmpty();
        RuleFor(x => x.ItemIds).NotNull().NotEmpty();
        RuleFor(x => x.OrganizationShareDetails).NotNull().NotEmpty();

        // The When guard skips the permission check if the share details are null, because
        // projecting a null list would throw.
        RuleFor(x => x).MustAsync(EntitySharePermissionValidation)
            .WithMessage("Do not have permission to share with all provided organizations.")
            .When(x => x.OrganizationShareDetails != null);
    }

    /// <summary>
    /// Collects each OrganizationId into a list and returns the repository's single verdict for
    /// that whole list; the cancellation token is unused.
    /// </summary>
    public Task<bool> EntitySharePermissionValidation(
           EntityShareCommand command,
           CancellationToken cancellationToken)
    {
        return _repo.EntityShareWithOrganizationsAllowed(
        command.OrganizationShareDetails.Select(x => x.OrganizationId).ToList());
    }
}
