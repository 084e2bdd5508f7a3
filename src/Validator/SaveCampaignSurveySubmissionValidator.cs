/*
 * Requires SaveCampaignSurveySubmissionCommand to carry both JsonResponseData and FromUrl; only
 * presence is checked, so malformed JSON content is not rejected here.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class SaveCampaignSurveySubmissionValidator : AbstractValidator<SaveCampaignSurveySubmissionCommand>
        {
        public SaveCampaignSurveySubmissionValidator()
        {
            RuleFor(x => x.JsonResponseData).NotNull().NotEmpty();
            RuleFor(x => x.FromUrl).NotNull().NotEmpty();
        }
    }
}
