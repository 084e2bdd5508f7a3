/*
 * Requires the item id and the language before an organization's language is changed. Null, empty
 * and whitespace-only values are all rejected.
 */
#region

using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;

#endregion

namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class UpdateLanguageForOrganizationValidator : AbstractValidator<UpdateLanguageForOrganizationCommand>
    {
        public UpdateLanguageForOrganizationValidator()
        {
            RuleFor(x => x.ItemId).NotNull().NotEmpty();
            RuleFor(y => y.Language).NotNull().NotEmpty();
        }
    }
}
