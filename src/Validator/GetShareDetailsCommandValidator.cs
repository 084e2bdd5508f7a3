/*
 * Rejects a null GetShareDetailsCommand and requires both EntityId and EntityName to be non-null
 * and non-empty; the two fields are separate rules, so both failures can be reported at once.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Request;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class GetShareDetailsCommandValidator : AbstractValidator<GetShareDetailsCommand>
    {
        public GetShareDetailsCommandValidator()
        {
            RuleFor(x => x)
                .NotNull();

            RuleFor(x => x.EntityId)
                .NotNull().NotEmpty();

            RuleFor(x => x.EntityName)
                .NotNull().NotEmpty();
        }
    }
}
