/*
 * Requires UserName and OrganizationId to be non-null and non-empty, each with its own message
 * naming the missing field.
 */
using FluentValidation;
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands.TenDays;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator.TenDays;

public class UserOrgAvailablityValidator : AbstractValidator<UserOrgAvailablityCommand>
{
    public UserOrgAvailablityValidator()
    {
        RuleFor(x => x.UserName).NotNull().NotEmpty().WithMessage("Username needed");
        RuleFor(x => x.OrganizationId).NotNull().NotEmpty().WithMessage("OrganizationId needed");
    }
}
