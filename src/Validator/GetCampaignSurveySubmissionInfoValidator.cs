/*
 * Requires GetCampaignSurveySubmissionInfoCommand to carry a non-null, non-empty ItemId; both
 * rules keep running, so a null ItemId reports two failures.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class GetCampaignSurveySubmissionInfoValidator : AbstractValidator<GetCampaignSurveySubmissionInfoCommand>
        {
        public GetCampaignSurveySubmissionInfoValidator()
        {
            RuleFor(x => x.ItemId).NotNull().NotEmpty();
        }
    }
}
