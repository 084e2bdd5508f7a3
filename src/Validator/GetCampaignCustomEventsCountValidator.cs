/*
 * Requires both CampaignId and MediaId on GetCampaignCustomEventsCountCommand; the rules keep
 * running after a failure, so a null value yields failures from both.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class GetCampaignCustomEventsCountValidator : AbstractValidator<GetCampaignCustomEventsCountCommand>
    {
        public GetCampaignCustomEventsCountValidator()
        {
            RuleFor(x => x.CampaignId).NotEmpty().NotNull();
            RuleFor(x => x.MediaId).NotEmpty().NotNull();
        }
    }
}
