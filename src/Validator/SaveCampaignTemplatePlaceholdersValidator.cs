/*
 * Requires a save-placeholders command to carry placeholders; null and empty values both fail, and
 * a null value reports twice.
 */
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using FluentValidation;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class SaveCampaignTemplatePlaceholdersValidator : AbstractValidator<SaveCampaignTemplatePlaceholdersCommand>
    {
        public SaveCampaignTemplatePlaceholdersValidator()
        {
            RuleFor(x => x.Placeholders).NotNull().NotEmpty();
        }
    }
}
