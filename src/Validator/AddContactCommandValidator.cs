using FluentValidation;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    /// <summary>
    /// The handler trims the name, salutation and source fields unconditionally, so they must not
    /// be null; a contact also needs an email or a phone to be matched by.
    /// </summary>
    public class AddContactCommandValidator : AbstractValidator<AddContactCommand>
    {
        public AddContactCommandValidator()
        {
            RuleFor(x => x.Salutation).NotNull();
            RuleFor(x => x.FirstName).NotNull();
            RuleFor(x => x.LastName).NotNull();
            RuleFor(x => x.JoinedFrom).NotNull();
            RuleFor(x => x.Email).NotNull().NotEmpty().When(x => string.IsNullOrWhiteSpace(x.Phone));
            RuleFor(x => x.Phone).NotNull().NotEmpty().When(x => string.IsNullOrWhiteSpace(x.Email));
        }
    }
}
