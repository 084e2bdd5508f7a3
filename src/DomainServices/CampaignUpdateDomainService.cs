/*
 * Applies campaign analytics updates by passing each command's campaign id and its analytics part
 * to IArcBusinessRepository, then returning the repository's bool. ProcessAsyncCampaignLead works
 * differently. It looks up the campaign's organization once, then saves an open event for each
 * email and open time, one at a time.
 */
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Ecap.Campaign.Service.Entity.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.DomainServices
{
    public class CampaignUpdateDomainService
    {
        private readonly IArcBusinessRepository _arcBusinessRepository;
        private readonly ILogger<CampaignUpdateDomainService> _logger;

        public CampaignUpdateDomainService(IArcBusinessRepository arcBusinessRepository, ILogger<CampaignUpdateDomainService> logger)
        {
            _arcBusinessRepository = arcBusinessRepository;
            _logger = logger;
        }

        public async Task<bool> ProcessAsyncCampaignLead(CampaignLeadUpdateCommand command)
        {
            // Looked up once before the loops, so every save below uses this same organization id.
            var organizationId = await _arcBusinessRepository.GetTheOrganizationIdFromACampaign(command.CampaignId);
            // Runs one save for each pair of opener email and opened time, so two emails with
            // three and one opened times give four saves. A null OpenerEmails or OpenedTime list
            // throws before or during the saves, and saves already made are not undone here.
            foreach (var x in command.CampaignAnalyticsLeadWise.OpenerEmails)
            {
                // Each save is awaited before the next one starts, so all saves have completed,
                // or their failure has surfaced, when this method returns.
                foreach (var y in x.OpenedTime)
                {
                    await _arcBusinessRepository.SaveLeadCampaignOpenEventIfNotExists(organizationId, command.CampaignId, x.Email, y);   
                }
            }

            // Returns true once every save has completed.
            return true;
        }


        public async Task<bool> ProcessAsyncCampaign(CampaignUpdateCommand command)
        {
            return await _arcBusinessRepository.UpdateTheCampaignStatus(command.CampaignId,
                command.AnalyticsDetails);
        }

        public async Task<bool> ProcessAsyncCampaignDomain(CampaignDomainUpdateCommand campaignDomainUpdateCommand)
        {
            return await _arcBusinessRepository.UpdateTheCampaignStatusDomain(campaignDomainUpdateCommand.CampaignId,
                campaignDomainUpdateCommand.CampaignAnalyticsDomainWise);
        }

        public async Task<bool> ProcessAsyncCampaignLocation(CampaignLocationUpdateCommand campaignLocationUpdateCommand)
        {
            return await _arcBusinessRepository.UpdateTheCampaignStatusLocation(campaignLocationUpdateCommand.CampaignId,
                campaignLocationUpdateCommand.CampaignAnalyticsLocationWise);
        }

        /// <summary>
        /// Unlike the methods above, this one takes the campaign id and the analytics text directly
        /// rather than a command.
        /// </summary>
        public async Task<bool> UpdateArcCampaignAnalytics(string campaignId, string analytics)
        {
            return await _arcBusinessRepository.UpdateArcCampaignAnalytics(campaignId, analytics);
        }
        
    }
}
