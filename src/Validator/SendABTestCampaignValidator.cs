/*
 * Requires SendABTestCampaignCommand to carry a non-null, non-empty ItemId; nothing else on the
 * command is checked here.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class SendABTestCampaignValidator : AbstractValidator<SendABTestCampaignCommand>
    {
        public SendABTestCampaignValidator()
        {
            RuleFor(x => x.ItemId).NotNull().NotEmpty();
        }
    }
}
