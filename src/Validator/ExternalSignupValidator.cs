/*
 * Requires each listed field of an ExternalSignupCommand to be non-null and non-empty, with no
 * format checks, so any non-empty email or phone string passes. Every property is its own rule, so
 * all missing fields are reported together rather than stopping at the first.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.DTO;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator;

public class ExternalSignupValidator : AbstractValidator<ExternalSignupCommand>
{
    public ExternalSignupValidator()
    {
        RuleFor(x => x.FirstName)
            .NotNull().NotEmpty();
        
        RuleFor(x => x.LastName)
            .NotNull().NotEmpty();

        RuleFor(x => x.OrganizationName)
            .NotNull().NotEmpty();

        RuleFor(x => x.UserEmail)
            .NotNull().NotEmpty();

        RuleFor(x => x.PhoneNumber)
            .NotNull().NotEmpty();

        RuleFor(x => x.Period)
            .NotNull().NotEmpty();

        RuleFor(x => x.Source)
            .NotNull().NotEmpty();

        RuleFor(x => x.Region)
            .NotNull().NotEmpty();

        RuleFor(x => x.PackageDetails)
            .NotNull().NotEmpty();
    }
}
