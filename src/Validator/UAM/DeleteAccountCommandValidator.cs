using FluentValidation;
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator.UAM;

/// <summary>
/// Deletion needs the feature switched on and a target user that exists and is not an admin, unless
/// a global admin asks for it.
/// </summary>
public class DeleteAccountCommandValidator : AbstractValidator<DeleteAccountCommand>
{
    private readonly IRequestRepository _requestRepository;
    private readonly ISecurityContextProvider _securityContextProvider;

    public DeleteAccountCommandValidator(IRequestRepository requestRepository, ISecurityContextProvider securityContextProvider)
    {
        _requestRepository = requestRepository;
        _securityContextProvider = securityContextProvider;

        // NotEmpty and the admin check are chained without a stop cascade, so NotBeAnAdmin can
        // still be called with an empty id.
        RuleFor(x => x.UserId).NotEmpty().MustAsync(NotBeAnAdmin).WithMessage("Deletion user should exist and not be an admin");
        // Applied to the whole command because the switch does not depend on any field.
        RuleFor(x => x).MustAsync(DeletionBeEnabled).WithMessage("User deletion is not enabled");
    }

    private async Task<bool> DeletionBeEnabled(DeleteAccountCommand command, CancellationToken token)
    {
        return await _requestRepository!.IsAccountDeletionEnabled();
    }

    private async Task<bool> NotBeAnAdmin(string userId, CancellationToken token)
    {
        var user=await _requestRepository!.GetUser(userId);
        SecurityContext sc = _securityContextProvider!.GetSecurityContext();
        // An unknown user id fails the rule, which is why the message also mentions that the user
        // must exist.
        if (user is null)
        {
            return false;
        }
        // Any role containing "admin_" in any letter case, for example "Org_Admin_X", blocks
        // deletion, unless a global admin asks for it.
        if (user.Roles.Any(x => x.Contains("admin_", StringComparison.InvariantCultureIgnoreCase)) && !sc.Roles.Contains("globaladmin"))
        {
            return false;
        }
        return true;
    }
}
