/*
 * Handles a CampaignDomainUpdateCommand by passing it straight to
 * CampaignUpdateDomainService.ProcessAsyncCampaignDomain and returning that call's bool result.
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
    public class CampaignDomainUpdateCommandHandler : ICommandHandler<CampaignDomainUpdateCommand,bool>
    {
        private readonly CampaignUpdateDomainService _campaignUpdateDomainService;
        public CampaignDomainUpdateCommandHandler( CampaignUpdateDomainService campaignUpdateDomainService)
        {
            _campaignUpdateDomainService = campaignUpdateDomainService;
        }

        public async Task<bool> HandleAsync(CampaignDomainUpdateCommand command)
        {
           return await _campaignUpdateDomainService.ProcessAsyncCampaignDomain(command);
        }
    }
}
