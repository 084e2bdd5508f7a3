/*
 * Accepts a GetUsersBySearchKeyCommand only when it is non-null and its SearchKey is non-null and
 * non-empty; a whitespace-only key also fails NotEmpty.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class GetUsersBySearchKeyCommandValidator : AbstractValidator<GetUsersBySearchKeyCommand>
    {
        public GetUsersBySearchKeyCommandValidator()
        {
            RuleFor(x => x)
                .NotNull();

            RuleFor(x => x.SearchKey)
                .NotNull().NotEmpty();
        }
    }
}
