/*
 * Checks an update command for a UILM config with the same field rules as creation. It requires
 * the identity, endpoint and credential fields, validates any attached webhook, and rejects
 * changes to an organization other than the caller's.
 */
#region

using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

#endregion

namespace Dalsalix.Blocks.Business.Signature.Services.Validator;

public class UpdateUILMConfigValidator : AbstractValidator<UpdateUILMConfigCommand>
{
    private ISecurityContextProvider _securityContextProvider;

    public UpdateUILMConfigValidator(ISecurityContextProvider securityContextProvider)
    {
        _securityContextProvider = securityContextProvider;
        RuleFor(x => x.ItemId).NotNull().NotEmpty();
        RuleFor(x => x.TokenUrl).NotNull().NotEmpty();
        RuleFor(x => x.SiteName).NotNull().NotEmpty();
        RuleFor(x => x.ClientId).NotNull().NotEmpty();
        RuleFor(x => x.ClientSecret).NotNull().NotEmpty();
        RuleFor(x => x.Name).NotNull().NotEmpty();

        // The webhook is optional; when present, it must satisfy the webhook validator's URL, verb
        // and payload rules.
        RuleFor(x => x.Webhook)
            .SetValidator(new WebhookConfigCommandValidator())
            .When(x => x.Webhook != null);

        RuleFor(x => x.OrganizationId)
            .NotNull()
            .NotEmpty()
            .Must(CheckTenantOrganization)
            .WithMessage("Your are not allowed to update the config");
    }

    /// <summary>
    /// Compares against the organization in the security context fetched at validation time, using
    /// exact, case-sensitive string equality.
    /// </summary>
    private bool CheckTenantOrganization(string organizationId) =>
        _securityContextProvider.GetSecurityContext().OrganizationId == organizationId;
}
