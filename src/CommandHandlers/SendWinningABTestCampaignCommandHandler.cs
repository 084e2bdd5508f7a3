/*
 * Sends the winner of an A/B test as a new campaign. After validation it loads the A/B test and
 * asks the repository for the winning campaign among the A and B ids, using the test's metric
 * type. It then builds a fresh copy of the winner with a new id and copied media details. The copy
 * must be created, and its id passed to the A/B test update, before a SendAbCampaignCommand with
 * SendWinner true is queued.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices.Campaign;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.UltimateCampaign;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class SendWinningABTestCampaignCommandHandler : ICommandHandler<SendWinningABTestCampaignCommand, SendWinningABTestCampaignResponse>
    {
        private readonly SendWinningABTestCampaignValidator _validator;
        private readonly ILogger<SendWinningABTestCampaignCommandHandler> _logger;
        private readonly ICampaignRepository _repo;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly IServiceClient _client;
        private readonly CampaignService _campaignService;

        public SendWinningABTestCampaignCommandHandler(SendWinningABTestCampaignValidator validator, ILogger<SendWinningABTestCampaignCommandHandler> logger, ICampaignRepository repo, ISecurityContextProvider securityContextProvider, IServiceClient client, CampaignService campaignService)
        {
            _validator = validator;
            _logger = logger;
            _repo = repo;
            _securityContextProvider = securityContextProvider;
            _client = client;
            _campaignService = campaignService;
        }

        public async Task<SendWinningABTestCampaignResponse> HandleAsync(SendWinningABTestCampaignCommand command)
        {
            _logger.LogInformation("{DeclaringTypeFullName} - {CurrentMethodName} - Time {DateTimeNow} -For Command - {Command}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, DateTime.Now, JsonConvert.SerializeObject(command));

            ValidationResult validationResult = _validator.Validate(command);

            // Validation failures are joined with "; " and returned before any repository call.
            if (!validationResult.IsValid)
            {
                return new SendWinningABTestCampaignResponse()
                {
                    Error = string.Join("; ", validationResult.Errors)
                };
            }

            _logger.LogInformation("Validated - {validationResult}", JsonConvert.SerializeObject(validationResult));

            // The lookup is scoped to the command's organization, which the scheduled handler
            // fills from its caller's security context.
            ABTestCampaign? ABTestCampaign = await _repo.GetABTestCampaign(command.ABTestCampaignId, command.OrganizationId);
            if (ABTestCampaign == null)
            {
                return new SendWinningABTestCampaignResponse()
                {
                    Error = "A/B Test Campaign is not found."
                };
            }

            _logger.LogInformation("ABTestCampaign - {ABTestCampaign}", JsonConvert.SerializeObject(ABTestCampaign));

            // WinningMetric must be set on the stored A/B test. Only its Type is used here, while
            // its Value fixed the schedule time in the scheduled handler.
            ArcCampaign? winningCampaign = await _repo.GetWinningCampaign(ABTestCampaign.CampaignIds.ACampaignId, ABTestCampaign.CampaignIds.BCampaignId, ABTestCampaign.WinningMetric!.Type, command.OrganizationId);
            if (winningCampaign == null)
            {
                return new SendWinningABTestCampaignResponse()
                {
                    Error = "Winning Campaign is not found."
                };
            }
            _logger.LogInformation("WinningCampaign - {winningCampaign}", JsonConvert.SerializeObject(winningCampaign));

            // The copy keeps the winner's targeting fields but takes a new id, audit fields and
            // tenant from the current context. It is therefore a separate record, not an update of
            // A or B.
            var campaign = ProcessCampaign(winningCampaign);

            _logger.LogInformation("ProcessCampaign - {campaign}", JsonConvert.SerializeObject(campaign));

            // Media details are assigned here because ProcessCampaign leaves that list unset;
            // every copied entry has FooterRequired false.
            campaign.CampaignMediaDetails = ProcessCampaignMediaDetails(winningCampaign.CampaignMediaDetails);

            _logger.LogInformation("ProcessCampaignMediaDetails - {campaign}", JsonConvert.SerializeObject(campaign));

            // CreateCampaign receives the copy with its media details attached; only its boolean
            // result is used.
            var createCampaignResult = await _campaignService.CreateCampaign(campaign);
            _logger.LogInformation($"Result of createCampaignResult -- {createCampaignResult}");

            // Each failure here returns a response with an Error when creating the
            // campaign or updating the ids fails, and nothing is sent.
            if (createCampaignResult)
            {
                // The A and B ids are passed back unchanged, so the repository receives the new
                // copy's ItemId alongside the original pair.
                var updateABTestCampaignIdsResult = await _repo.UpdateABTestCampaignIds(command.ABTestCampaignId, ABTestCampaign.CampaignIds.ACampaignId, ABTestCampaign.CampaignIds.BCampaignId, campaign.ItemId, command.OrganizationId);
                _logger.LogInformation($"Result of updateABTestCampaignIdsResult -- {updateABTestCampaignIdsResult}");

                if (updateABTestCampaignIdsResult)
                {
                    //Send to arc campaign queue
                    _logger.LogInformation("Sending winning campaign - {Campaign}", campaign.ItemId);
                    // The message carries the A/B test id, not the new campaign's id, which
                    // appears only in the log line above.
                    _client.SendToQueue<bool>("Arc.Campaign.Transactional.Listener", new SendAbCampaignCommand()
                    {
                        ItemId = command.ABTestCampaignId,
                        SendWinner=true
                    });
                }
                else
                {
                    return new SendWinningABTestCampaignResponse()
                    {
                        Error = "A/B Test Campaign ids could not be updated."
                    };
                }
            }            
            else
            {
                return new SendWinningABTestCampaignResponse()
                {
                    Error = "Winning Campaign could not be created."
                };
            }

            // Reached only when creation, the id update and queueing have all gone through.
            return new SendWinningABTestCampaignResponse();
        }

        /// <summary>
        /// Builds a new ArcCampaign rather than changing the winner. A fresh GUID serves as both
        /// ItemId and WorkflowInstance, dates use local time, and status is set to Published with
        /// fixed Email and REGULAR types.
        /// </summary>
        public ArcCampaign ProcessCampaign(ArcCampaign campaign)
        {
            var campaignId = Guid.NewGuid().ToString();
            var securityContext = _securityContextProvider.GetSecurityContext();
            // Read and update roles derive from the winner's organization, so for OrganizationId
            // org1 both arrays hold admin, admin_org1 and user_org1. Name, filters, query,
            // target-all and segmentation fields are assigned directly from the winner.
            var campaignFromRepo = new ArcCampaign()
            {
                ItemId = campaignId,
                CreatedBy = securityContext.UserId,
                CreateDate = DateTime.Now,
                Language = "en-US",
                LastUpdateDate = DateTime.Now,
                LastUpdatedBy = securityContext.UserId,
                Tags = new string[] { "Is-A-ArcCampaign", "Is-A-ABTestCampaign" },
                TenantId = securityContext.TenantId,
                RolesAllowedToRead = new string[] { "admin", "admin_" + campaign.OrganizationId, "user_" + campaign.OrganizationId},
                RolesAllowedToUpdate = new string[] { "admin", "admin_" + campaign.OrganizationId, "user_" + campaign.OrganizationId},
                Type = "Email",
                CampaignActionType = "REGULAR",
                Name = campaign.Name,
                WorkflowInstance = campaignId,
                OrganizationId = campaign.OrganizationId,
                Status = "Published",
                Filters = campaign.Filters,
                CampaignPublishGraphQLQuery = campaign.CampaignPublishGraphQLQuery,
                IsCampaignTargetAll = campaign.IsCampaignTargetAll,
                CampaignPublisherDetailForTargetAll = campaign.CampaignPublisherDetailForTargetAll,
                SegmentationType = campaign.SegmentationType,
                SegmentationExternalInfo = campaign.SegmentationExternalInfo
            };
            return campaignFromRepo;
        }

        /// <summary>
        /// Copies each media entry field by field into a new list and sets FooterRequired to false
        /// whatever the winner had; an empty input gives an empty list.
        /// </summary>
        private List<CampaignMediaDetails> ProcessCampaignMediaDetails(List<CampaignMediaDetails> campaignMediaDetails)
        {
            var processedCampaignMediaDetails = new List<CampaignMediaDetails>();
            foreach (var item in campaignMediaDetails)
            {
                processedCampaignMediaDetails.Add(new CampaignMediaDetails()
                {
                    MediaId = item.MediaId,
                    CampaignType = item.CampaignType,
                    Entity = item.Entity,
                    Filter = item.Filter,
                    Templet = item.Templet,
                    Subject = item.Subject,
                    CustomFromName = item.CustomFromName,
                    FooterRequired = false
                });
            }
            return processedCampaignMediaDetails;
        }
    }
}
