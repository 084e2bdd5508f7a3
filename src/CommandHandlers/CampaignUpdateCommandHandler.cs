/*
 * Handles a CampaignUpdateCommand by handing it unchanged to
 * CampaignUpdateDomainService.ProcessAsyncCampaign and returning that call's bool result.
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
    public class CampaignUpdateCommandHandler : ICommandHandler<CampaignUpdateCommand,bool>
    {
        private readonly CampaignUpdateDomainService _campaignUpdateDomainService;
        public CampaignUpdateCommandHandler( CampaignUpdateDomainService campaignUpdateDomainService)
        {
            _campaignUpdateDomainService = campaignUpdateDomainService;
        }

        public async Task<bool> HandleAsync(CampaignUpdateCommand command)
        {
           return await _campaignUpdateDomainService.ProcessAsyncCampaign(command);
        }
    }
}
