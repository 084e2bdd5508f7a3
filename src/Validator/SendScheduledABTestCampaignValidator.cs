/*
 * Requires ABTestCampaignId and OrganizationId on SendScheduledABTestCampaignCommand, with the
 * same two rules as the winning-campaign validator; each field is checked independently.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class SendScheduledABTestCampaignValidator : AbstractValidator<SendScheduledABTestCampaignCommand>
    {
        public SendScheduledABTestCampaignValidator()
        {
            RuleFor(x => x.ABTestCampaignId).NotNull().NotEmpty();
            RuleFor(x => x.OrganizationId).NotNull().NotEmpty();
        }
    }
}
