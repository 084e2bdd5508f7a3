/*
 * Defines the FluentValidation rules for a campaign-creation command. Organization, segments,
 * type, source and name are always required. Schedule date and time zone are required only for
 * scheduled campaigns, which are those whose action type equals "SCHEDULER".
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class MakeCampaignValidator : AbstractValidator<MakeCampaignCommand>
    {
        public MakeCampaignValidator()
        {
            RuleFor(x => x.OrganizationId).NotNull().NotEmpty();
            RuleFor(x => x.Segments).NotNull().NotEmpty();
            RuleFor(x => x.Type).NotNull().NotEmpty();
            RuleFor(x => x.Source).NotNull().NotEmpty();

            RuleFor(x => x.CampaignActionType).NotNull()
                .When(x => !string.IsNullOrWhiteSpace(x.CampaignActionType) && x.CampaignActionType == "SCHEDULER");
            RuleFor(x => x.Name).NotNull().NotEmpty();
            // The action type must match "SCHEDULER" exactly, since the comparison is
            // case-sensitive. A value of "scheduler" therefore leaves ScheduleDate and TimeZone
            // unchecked.
            RuleFor(x => x.ScheduleDate).NotNull().NotEmpty()
                .When(x => !string.IsNullOrWhiteSpace(x.CampaignActionType) && x.CampaignActionType == "SCHEDULER");
            RuleFor(x => x.TimeZone).NotNull().NotEmpty()
                .When(x => !string.IsNullOrWhiteSpace(x.CampaignActionType) && x.CampaignActionType == "SCHEDULER");
        }
    }
}
