/*
 * Requires ABTestCampaignId and OrganizationId on SendWinningABTestCampaignCommand; each rule runs
 * independently, so missing both reports failures for both fields.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class SendWinningABTestCampaignValidator : AbstractValidator<SendWinningABTestCampaignCommand>
    {
        public SendWinningABTestCampaignValidator()
        {
            RuleFor(x => x.ABTestCampaignId).NotNull().NotEmpty();
            RuleFor(x => x.OrganizationId).NotNull().NotEmpty();
        }
    }
}
