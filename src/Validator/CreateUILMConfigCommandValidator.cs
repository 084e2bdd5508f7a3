/*
 * Checks a create command for a UILM config before it is handled. It requires the identity,
 * endpoint and credential fields, runs the webhook rules on any attached webhook, and accepts the
 * organization only when it matches the caller's security context.
 */
#region

using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

#endregion

namespace Dalsalix.Blocks.Business.Signature.Services.Validator;

public class CreateUILMConfigCommandValidator : AbstractValidator<CreateUILMConfigCommand>
{
    private ISecurityContextProvider _securityContextProvider;

    public CreateUILMConfigCommandValidator(ISecurityContextProvider securityContextProvider)
    {
        _securityContextProvider = securityContextProvider;
        RuleFor(x => x.ItemId).NotNull().NotEmpty();
        RuleFor(x => x.TokenUrl).NotNull().NotEmpty();
        RuleFor(x => x.SiteName).NotNull().NotEmpty();
        RuleFor(x => x.ClientId).NotNull().NotEmpty();
        RuleFor(x => x.ClientSecret).NotNull().NotEmpty();
        RuleFor(x => x.Name).NotNull().NotEmpty();
        // A null webhook passes; a webhook that is present must pass every rule in the webhook
        // validator.
        RuleFor(x => x.Webhook)
            .SetValidator(new WebhookConfigCommandValidator())
            .When(x => x.Webhook != null);
        RuleFor(x => x.OrganizationId)
            .NotNull()
            .NotEmpty()
            .Must(CheckTenantOrganization)
            .WithMessage("Your are not allowed to add the config");
    }

    /// <summary>
    /// Reads the security context on each validation, so the check follows the current caller.
    /// Matching uses exact, case-sensitive string equality.
    /// </summary>
    private bool CheckTenantOrganization(string organizationId) =>
        _securityContextProvider.GetSecurityContext().OrganizationId == organizationId;
}
