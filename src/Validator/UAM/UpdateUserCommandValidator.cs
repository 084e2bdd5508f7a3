/*
 * Rejects an update whose phone number contains a space character, the same check
 * CreateUserCommandValidator applies on creation.
 */
using FluentValidation;
using DalsalixBlocks.Uam.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator.UAM;

public class UpdateUserCommandValidator : AbstractValidator<UpdateUserCommand>
{
	public UpdateUserCommandValidator()
	{
        RuleFor(x => x.PhoneNumber)
            .Must(BeValidPhoneNumber).WithMessage("Phone number must not contain any spaces.");
    }

    private bool BeValidPhoneNumber(string phoneNumber)
    {
        // A null phone number passes, so an update may leave it out.
        if (phoneNumber == null)
        {
            return true;
        }
        return !phoneNumber.Contains(' ');
    }
}
