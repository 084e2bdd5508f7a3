/*
 * Requires GetCampaignSurveyCommand to carry FromUrl; a null value fails both NotNull and
 * NotEmpty, giving two errors.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class GetCampaignSurveyValidator : AbstractValidator<GetCampaignSurveyCommand>
        {
        public GetCampaignSurveyValidator()
        {
            RuleFor(x => x.FromUrl).NotNull().NotEmpty();
        }
    }
}
