/*
 * Validates an import-users request by requiring a non-null, non-empty FileId; no other field is
 * checked.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;

namespace Services.Validators
{
    public class ImportUsersFileValidator : AbstractValidator<ImportUsersValidationCommand>
    {
        public ImportUsersFileValidator()
        {
            RuleFor(x => x.FileId).NotNull().NotEmpty();
        }
    }
}
