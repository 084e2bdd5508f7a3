/*
 * Checks a signatory's email and first name, and runs the injected coordinate validator on each
 * entry of SignatoryCoordinates; no rule here requires that list to be present.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator;

public class SignatoryWithCoordinatesValidator : AbstractValidator<SignatoryWithCoordinate>
{
    public SignatoryWithCoordinatesValidator(SignatoryCoordinatesValidator signatoryCoordinatesValidator)
    {
        RuleFor(x => x.Email).NotNull().NotEmpty();
        RuleFor(x => x.FirstName).NotNull().NotEmpty();
        RuleForEach(x => x.SignatoryCoordinates).SetValidator(signatoryCoordinatesValidator);
    }
}
