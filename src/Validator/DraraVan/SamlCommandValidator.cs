/*
 * Declares a FluentValidation validator for SamlCommand whose constructor registers no rules, so
 * any instance passes validation.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands.DraraVan;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator.DraraVan
{
    public class SamlCommandValidator : AbstractValidator<SamlCommand>
    {
        public SamlCommandValidator()
        {
        }
    }
}
