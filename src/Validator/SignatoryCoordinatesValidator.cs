/*
 * Checks one signature placement: the file and coordinate ids must be present, and the position,
 * size and page may not be negative.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator;

public class SignatoryCoordinatesValidator : AbstractValidator<SignatoryCoordinate>
{
    public SignatoryCoordinatesValidator()
    {
        RuleFor(x => x.FileId).NotNull().NotEmpty();
        RuleFor(x => x.CoordinateId).NotNull().NotEmpty();
        // Zero passes each bound, so X = 0 or a zero Width is accepted, while -1 fails with that
        // field's own message.
        RuleFor(x => x.X).NotNull().GreaterThanOrEqualTo(0).WithMessage("X cannot be negative");
        RuleFor(x => x.Y).NotNull().GreaterThanOrEqualTo(0).WithMessage("Y cannot be negative");
        RuleFor(x => x.Width).NotNull().GreaterThanOrEqualTo(0).WithMessage("Width cannot be negative");
        RuleFor(x => x.Height).NotNull().GreaterThanOrEqualTo(0).WithMessage("Height cannot be negative");
        RuleFor(x => x.PageNumber).GreaterThanOrEqualTo(0).WithMessage("PageNumber cannot be negative");
    }
}
