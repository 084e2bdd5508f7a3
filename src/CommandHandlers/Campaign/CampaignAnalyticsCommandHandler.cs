/*
 * Rebuilds a campaign's analytics snapshot. It loads the campaign to get its priority, then asks
 * the campaign service for the log count of each of fourteen event names. The counts and a local
 * timestamp are serialized to JSON and stored through the update domain service. Each count is
 * awaited before the next query starts, so the queries run one after another rather than in
 * parallel. Handle blocks on HandleAsync.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Campaign;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices.Campaign;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Campaign;

public class CampaignAnalyticsCommandHandler : ICommandHandler<CampaignAnalyticsCommand, CommandResponse>
{
    private readonly CampaignUpdateDomainService _campaignUpdateDomainService;
    private readonly ICampaignRepository _campaignRepository;
    private readonly CampaignService _campaignService;

    public CampaignAnalyticsCommandHandler(CampaignUpdateDomainService campaignUpdateDomainService,
        ICampaignRepository campaignRepository, CampaignService campaignService)
    {
        _campaignUpdateDomainService = campaignUpdateDomainService;
        _campaignRepository = campaignRepository;
        _campaignService = campaignService;
    }

    public CommandResponse Handle(CampaignAnalyticsCommand command)
    {
        return HandleAsync(command).Result;
    }

    public async Task<CommandResponse> HandleAsync(CampaignAnalyticsCommand command)
    {
        // The campaign's Priority is read for every count, so the campaign must exist for this id.
        var campaign = await _campaignRepository.GetArcCampaign(command.CampaignId);

        // Each property takes the count for the event string of the same name, so the strings must
        // match the values written to the logs. "Send" and "Sent" are counted separately. DateTime
        // uses local time, not UTC.
        var campaignAnalytics = new CampaignAnalytics
        {
            Selected = await _campaignService.GetEventCountFromArcCampaignLogs(command.CampaignId,campaign.Priority, "Selected"),
            Send = await _campaignService.GetEventCountFromArcCampaignLogs(command.CampaignId,campaign.Priority,"Send"),
            Reject = await _campaignService.GetEventCountFromArcCampaignLogs(command.CampaignId,campaign.Priority,"Reject"),
            Delivery = await _campaignService.GetEventCountFromArcCampaignLogs(command.CampaignId,campaign.Priority,"Delivery"),
            Bounce = await _campaignService.GetEventCountFromArcCampaignLogs(command.CampaignId,campaign.Priority,"Bounce"),
            Complaint = await _campaignService.GetEventCountFromArcCampaignLogs(command.CampaignId,campaign.Priority,"Complaint"),
            Click = await _campaignService.GetEventCountFromArcCampaignLogs(command.CampaignId,campaign.Priority,"Click"),
            Open = await _campaignService.GetEventCountFromArcCampaignLogs(command.CampaignId,campaign.Priority,"Open"),
            RenderingFailure = await _campaignService.GetEventCountFromArcCampaignLogs(command.CampaignId,campaign.Priority,"RenderingFailure"),
            RenderingSuccess = await _campaignService.GetEventCountFromArcCampaignLogs(command.CampaignId,campaign.Priority,"RenderingSuccess"),
            Unsubscribed = await _campaignService.GetEventCountFromArcCampaignLogs(command.CampaignId,campaign.Priority,"Unsubscribed"),
            Sent = await _campaignService.GetEventCountFromArcCampaignLogs(command.CampaignId,campaign.Priority,"Sent"),
            UnSent = await _campaignService.GetEventCountFromArcCampaignLogs(command.CampaignId,campaign.Priority,"UnSent"),
            Sending = await _campaignService.GetEventCountFromArcCampaignLogs(command.CampaignId,campaign.Priority,"Sending"),
            DateTime = DateTime.Now
        };

        // The snapshot is passed as one JSON string, not as separate fields.
        await _campaignUpdateDomainService.UpdateArcCampaignAnalytics(command.CampaignId, 
            JsonConvert.SerializeObject(campaignAnalytics));
        
        // An empty response means success, and no counts are returned to the caller.
        return new CommandResponse();
    }
}
