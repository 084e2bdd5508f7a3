/*
 * Requires CheckCampaignSurveySubmissionCommand to carry a FromUrl; both rules keep running, so a
 * null FromUrl reports two failures.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class CheckCampaignSurveySubmissionValidator : AbstractValidator<CheckCampaignSurveySubmissionCommand>
        {
        public CheckCampaignSurveySubmissionValidator()
        {
            RuleFor(x => x.FromUrl).NotNull().NotEmpty();
        }
    }
}
