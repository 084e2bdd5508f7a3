/*
 * Validates one imported user row. Salutation, first name, last name and email must be non-empty,
 * language must be "English" or "German", and role must be "Admin" or "User". Rows with role
 * "User" must also list features.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;

namespace Services.Validators
{
    public class ImportUserDataValidator : AbstractValidator<ImportUserData>
    {
        public ImportUserDataValidator()
        {
            RuleFor(x => x.Salutation).NotNull().NotEmpty();
            RuleFor(x => x.FirstName).NotNull().NotEmpty();
            RuleFor(x => x.LastName).NotNull().NotEmpty();
            RuleFor(x => x.Email).NotNull().NotEmpty();
            // Both checks are exact and case-sensitive, so "english" or a null value fails.
            RuleFor(x => x.Language).Must(language => language == "English" || language == "German");
            RuleFor(x => x.Role).Must(role => role == "Admin" || role == "User");
            When(x => x.Role == "User", () =>
            {
                RuleFor(x => x.Features).NotNull().NotEmpty();
            });
        }
    }
}
