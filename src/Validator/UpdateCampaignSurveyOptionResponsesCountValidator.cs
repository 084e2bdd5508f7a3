/*
 * Requires a non-null, non-empty ItemId on UpdateCampaignSurveyOptionResponsesCountCommand; only
 * presence is checked, with no lookup that the item exists.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class UpdateCampaignSurveyOptionResponsesCountValidator : AbstractValidator<UpdateCampaignSurveyOptionResponsesCountCommand>
    {
        public UpdateCampaignSurveyOptionResponsesCountValidator()
        {
            RuleFor(x => x.ItemId).NotNull().NotEmpty();
        }
    }
}
