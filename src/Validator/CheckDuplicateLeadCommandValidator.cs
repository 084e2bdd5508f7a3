/*
 * Validates CheckDuplicateLeadCommand so that Phone and Email are both non-null and at least one
 * of them is non-empty.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class CheckDuplicateLeadCommandValidator : AbstractValidator<CheckDuplicateLeadCommand>
    {
        public CheckDuplicateLeadCommandValidator()
        {
            RuleFor(x => x.Phone).NotNull();
            RuleFor(x => x.Email).NotNull();
            // Trace: Email "" with Phone "555" passes; if both are "", both blocks below fire and
            // report two failures.
            When(x => string.IsNullOrEmpty(x.Email), () =>
            {
                RuleFor(x => x.Phone).NotEmpty();
            });
            When(x => string.IsNullOrEmpty(x.Phone), () =>
            {
                RuleFor(x => x.Email).NotEmpty();
            });
        }
    }
}
