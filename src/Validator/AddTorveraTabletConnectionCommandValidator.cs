/*
 * FluentValidation rules for AddTorveraTabletConnectionCommand: Email must be non-null and
 * non-empty, while the other five listed fields only need to be non-null.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
  public class AddTorveraTabletConnectionCommandValidator:AbstractValidator<AddTorveraTabletConnectionCommand>
        {
        public AddTorveraTabletConnectionCommandValidator()
        {
            RuleFor(x => x.Email).NotNull().NotEmpty();
            // Only null is rejected here, so an empty Phone string still passes.
            RuleFor(x => x.Phone).NotNull();
            RuleFor(x => x.FirstName).NotNull();
            RuleFor(x => x.LastName).NotNull();
            RuleFor(x => x.Salutation).NotNull();
            RuleFor(x => x.JoinedFrom).NotNull();
        }
    }
}
