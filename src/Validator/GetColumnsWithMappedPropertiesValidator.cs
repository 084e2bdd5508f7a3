/*
 * Requires a GetColumnsWithMappedPropertiesCommand to carry a non-null, non-empty FileId and
 * checks nothing else on it.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class GetColumnsWithMappedPropertiesValidator : AbstractValidator<GetColumnsWithMappedPropertiesCommand>
    {
        public GetColumnsWithMappedPropertiesValidator()
        {
            RuleFor(x => x.FileId)
                .NotNull().NotEmpty();
        }
    }
}
