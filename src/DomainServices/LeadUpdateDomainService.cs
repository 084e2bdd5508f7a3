/*
 * Copies a lead event from a LeadUpdateCommand into a LeadEventSummary and passes it to the
 * repository, which updates the lead named by command.LeadId.
 */
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Ecap.Campaign.Service.Entity.Commands;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using System;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.DomainServices
{
    public class LeadUpdateDomainService
    {
        private readonly IArcBusinessRepository _arcBusinessRepository;
        private readonly ILogger<LeadUpdateDomainService> _logger;

        public LeadUpdateDomainService(IArcBusinessRepository arcBusinessRepository, ILogger<LeadUpdateDomainService> logger)
        {
            _arcBusinessRepository = arcBusinessRepository;
            _logger = logger;
        }

        public Task<bool> UpdateTheLeadStatus(LeadUpdateCommand command)
        {
            var firedAt = DateTime.Now;
            // TryParse always assigns its out value, so an unparsable FiredAt makes firedAt
            // DateTime.MinValue rather than the current time.
            DateTime.TryParse(command.LeadEvent.FiredAt, out firedAt);
            // Every field except FiredAt is copied from the event unchanged.
            var payload = new LeadEventSummary()
            {
                ActionType = command.LeadEvent.ActionType,
                CampaignId = command.LeadEvent.CampaignId,
                DataId = command.LeadEvent.DataId,
                Email = command.LeadEvent.Email,
                EmailType = command.LeadEvent.EmailType,
                FiredAt = firedAt,
                FirstName = command.LeadEvent.FirstName,
                IpOpt = command.LeadEvent.IpOpt,
                LastName = command.LeadEvent.LastName,
                ListId = command.LeadEvent.ListId,
                NewEmail = command.LeadEvent.NewEmail,
                OldEmail = command.LeadEvent.OldEmail,
                Reason = command.LeadEvent.Reason,
                TenantId = command.LeadEvent.TenantId
            };
            // The repository's task is returned without awaiting, so its result or failure reaches
            // the caller directly.
            return _arcBusinessRepository.UpdateTheLeadStatus(command.LeadId, payload);
        }
    }
}
