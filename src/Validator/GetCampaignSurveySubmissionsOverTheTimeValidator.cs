/*
 * Requires both ends of the time range on GetCampaignSurveySubmissionsOverTheTimeCommand; their
 * order is not checked, so a FromDateTime later than ToDateTime still passes.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class GetCampaignSurveySubmissionsOverTheTimeValidator : AbstractValidator<GetCampaignSurveySubmissionsOverTheTimeCommand>
    {
        public GetCampaignSurveySubmissionsOverTheTimeValidator()
        {
            RuleFor(x => x.FromDateTime).NotNull().NotEmpty();
            RuleFor(x => x.ToDateTime).NotNull().NotEmpty();
        }
    }
}
