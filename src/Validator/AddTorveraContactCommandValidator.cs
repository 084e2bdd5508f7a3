using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    /// <summary>
    /// Fields the handler trims unconditionally must not be null; a contact without an email needs
    /// a phone, and Shop and JoinedFrom must hold a value, as for a House of Torvera participant.
    /// </summary>
    public class AddTorveraContactCommandValidator : AbstractValidator<AddTorveraContactCommand>
    {
        public AddTorveraContactCommandValidator()
        {
            RuleFor(x => x.Salutation).NotNull();
            RuleFor(x => x.FirstName).NotNull();
            RuleFor(x => x.LastName).NotNull();
            RuleFor(x => x.Email).NotNull();
            RuleFor(x => x.Phone).NotNull().NotEmpty().When(x => string.IsNullOrWhiteSpace(x.Email));
            RuleFor(x => x.Shop).NotNull().NotEmpty();
            RuleFor(x => x.JoinedFrom).NotNull().NotEmpty();
        }
    }
}
