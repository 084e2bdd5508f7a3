/*
 * Requires a path, a config id and a verb for an external UILM call. The verb must be a defined
 * enum value and not the type's default.
 */
#region

using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;

#endregion

namespace Dalsalix.Blocks.Business.Signature.Services.Validator;

public class ExternalUILMValidator : AbstractValidator<ExternalUILMCommand>
{
    public ExternalUILMValidator()
    {
        RuleFor(x => x.Path).NotNull().NotEmpty();
        RuleFor(x => x.ConfigId).NotNull().NotEmpty();
        RuleFor(x => x.Verb).NotNull().NotEmpty().IsInEnum();
    }
}
