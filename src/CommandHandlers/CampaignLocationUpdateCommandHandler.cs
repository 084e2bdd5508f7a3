/*
 * Handles a CampaignLocationUpdateCommand by passing it straight to
 * CampaignUpdateDomainService.ProcessAsyncCampaignLocation and returning that call's bool result.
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
    public class CampaignLocationUpdateCommandHandler : ICommandHandler<CampaignLocationUpdateCommand,bool>
    {
        private readonly CampaignUpdateDomainService _campaignUpdateDomainService;
        public CampaignLocationUpdateCommandHandler( CampaignUpdateDomainService campaignUpdateDomainService)
        {
            _campaignUpdateDomainService = campaignUpdateDomainService;
        }

        public async Task<bool> HandleAsync(CampaignLocationUpdateCommand command)
        {
           return await _campaignUpdateDomainService.ProcessAsyncCampaignLocation(command);
        }
    }
}
