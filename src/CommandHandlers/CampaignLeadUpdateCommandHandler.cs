/*
 * Handles a CampaignLeadUpdateCommand by handing it unchanged to
 * CampaignUpdateDomainService.ProcessAsyncCampaignLead and returning that call's bool result.
 */
using System;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System.Threading.Tasks;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices;
using Dalsalix.Ecap.Campaign.Service.Entity.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    /// <summary>
    /// Holds only the injected domain service and adds no checks, so every result and failure comes
    /// from that service.
    /// </summary>
    public class CampaignLeadUpdateCommandHandler : ICommandHandler<CampaignLeadUpdateCommand,bool>
    {
        private readonly CampaignUpdateDomainService _campaignUpdateDomainService;
        public CampaignLeadUpdateCommandHandler( CampaignUpdateDomainService campaignUpdateDomainService)
        {
            _campaignUpdateDomainService = campaignUpdateDomainService;
        }

        public async Task<bool> HandleAsync(CampaignLeadUpdateCommand command)
        {
           return await _campaignUpdateDomainService.ProcessAsyncCampaignLead(command);
        }
    }
}
