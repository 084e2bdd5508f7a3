/*
 * Records one survey response for a form, campaign and lead identified by the last three segments
 * of FromUrl, then announces it on two queues and can also email a notification. HandleAsync runs
 * the same validation and lookup chain as the check handler but requires that no response is
 * stored yet, so a second submission for the same combination is rejected. The saved entity takes
 * its ownership, audit and access roles from the campaign and its tenant from the caller's
 * security context. After saving, it queues a count update and a lead timeline event. It sends an
 * email through SendEmailToNotify only when the form asks for immediate notification.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using Dalsalix.Blocks.Business.Signature.Services.EmailSenderService;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Threading.Tasks;
using System.Linq;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using System.Collections.Generic;

namespace Dalsalix.Blocks.Business.Signature.CommandHandlers
{
    public class SaveCampaignSurveySubmissionCommandHandler : ICommandHandler<SaveCampaignSurveySubmissionCommand, SaveCampaignSurveySubmissionResponse>
    {
        private readonly ILogger<SaveCampaignSurveySubmissionCommandHandler> _logger;

        private readonly ICampaignRepository _campaignRepository;
        private readonly SaveCampaignSurveySubmissionValidator _validator;
        private readonly ISecurityContextProvider _securityContextProvider;
        /// <summary>
        /// Queue client for the count update and the lead timeline event; the results of both sends
        /// are not inspected.
        /// </summary>
        private readonly IServiceClient _client;
        /// <summary>
        /// Supplies the tenant-admin token that is used only for the notification email.
        /// </summary>
        private readonly AccessTokenProvider _accessTokenProvider;
        private readonly IEmailService _emailService;

        public SaveCampaignSurveySubmissionCommandHandler(ILogger<SaveCampaignSurveySubmissionCommandHandler> logger, ICampaignRepository campaignRepository, SaveCampaignSurveySubmissionValidator validator, ISecurityContextProvider securityContextProvider, IServiceClient client, AccessTokenProvider accessTokenProvider, IEmailService emailService)
        {

            _logger = logger;
            _campaignRepository = campaignRepository;
            _validator = validator;
            _securityContextProvider = securityContextProvider;
            _client = client;
            _accessTokenProvider = accessTokenProvider;
            _emailService = emailService;
        }
        /// <summary>
        /// Only HandleAsync is implemented, and this always throws.
        /// </summary>
        public SaveCampaignSurveySubmissionResponse Handle(SaveCampaignSurveySubmissionCommand command)
        {
            throw new NotSupportedException();
        }
        public async Task<SaveCampaignSurveySubmissionResponse> HandleAsync(SaveCampaignSurveySubmissionCommand command)
        {
            _logger.LogInformation(
                    "{DeclaringTypeFullName} - {CurrentMethodName} - Time {DateTimeNow} -For Command - {Command}",
                    System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod()!.Name,
                    DateTime.Now,
                    JsonConvert.SerializeObject(command));

            var validationResult = _validator.Validate(command);
            if (!validationResult.IsValid)
            {
                return new SaveCampaignSurveySubmissionResponse { Error = string.Join("; ", validationResult.Errors) };
            }

            _logger.LogInformation("Validated - {validationResult}", JsonConvert.SerializeObject(validationResult));
            string currentUrl = command.FromUrl;

            string[] urlSegments = currentUrl.Split("/");
            // Same parsing as the check handler: index 0 is the form id, 1 the campaign id and 2
            // the lead id.
            string[] idsFromUrl = urlSegments.Skip(urlSegments.Length - 3).ToArray();

            DalsalixBlocks.Entities.Series.Two.PrimaryEntities.UltimateCampaign.ArcCampaign campaign = await _campaignRepository.GetArcCampaign(idsFromUrl[1]);
            if (campaign == null)
            {
                return new SaveCampaignSurveySubmissionResponse { Error = "An error has been occurred." };
            }
            CampaignSurveyForm campaignSurveyForm = await _campaignRepository.GetCampaignSurveyForm(idsFromUrl[0]);
            if (campaignSurveyForm == null)
            {
                return new SaveCampaignSurveySubmissionResponse { Error = "An error has been occurred." };
            }
            // A form with feedback collection switched off rejects the submission before the lead
            // is read.
            if (!campaignSurveyForm.FeedbackCollectionStatus)
                return new SaveCampaignSurveySubmissionResponse { Error = "An error has been occurred." };
            ArcLeadAndTimeLine lead = await _campaignRepository.GetArcLeadAndTimeLine(idsFromUrl[2]);
            
            if (lead == null)
            {
                return new SaveCampaignSurveySubmissionResponse { Error = "An error has been occurred." };
            }

            CampaignSurveySubmissionCommand campaignSurveySubmissionCommand = new CampaignSurveySubmissionCommand { CampaignId = idsFromUrl[1], CampaignSurveyFormId = idsFromUrl[0], LeadId = idsFromUrl[2] };

            var campaignSurveyFormResponse = await _campaignRepository.GetCampaignSurveyFormResponse(campaignSurveySubmissionCommand);
            // A stored response for this form, campaign and lead already exists, so the submission
            // is refused as a duplicate with the generic error.
            if (campaignSurveyFormResponse != null)
            {
                return new SaveCampaignSurveySubmissionResponse { Error = "An error has been occurred." };
            }

            // ItemId is a fresh GUID string. CreatedBy and LastUpdatedBy are copied from the
            // campaign rather than from the caller, and both dates use local time. The read and
            // update roles are the same three: for OrganizationId O1 they are admin, admin_O1 and
            // user_O1.
            CampaignSurveyFormResponse campaignSurveyFormResponseToSave = new CampaignSurveyFormResponse
            {
                ItemId= Guid.NewGuid().ToString(),
                CreatedBy = campaign.CreatedBy,
                CreateDate = DateTime.Now,
                Language = "en-US",
                LastUpdateDate = DateTime.Now,
                LastUpdatedBy = campaign.LastUpdatedBy,
                Tags = new string[] { "Is-A-CampaignSurveyFormResponse" },
                TenantId = _securityContextProvider.GetSecurityContext().TenantId,
                RolesAllowedToRead= new string[] { "admin", "admin_" + campaign.OrganizationId, "user_" + campaign.OrganizationId },
                RolesAllowedToUpdate= new string[] { "admin", "admin_" + campaign.OrganizationId, "user_" + campaign.OrganizationId },
                OrganizationId= campaign.OrganizationId,
                CampaignId= campaignSurveySubmissionCommand.CampaignId,
                CampaignSurveyFormId= campaignSurveySubmissionCommand.CampaignSurveyFormId,
                LeadId= campaignSurveySubmissionCommand.LeadId,
                JsonResponseData= command.JsonResponseData
            };

            // The save happens before both queue sends, so the ItemId they carry already names a
            // stored response.
            await _campaignRepository.SaveCampaignSurveyFormResponse(campaignSurveyFormResponseToSave);

            // Passes only the new ItemId, so the option-count update depends on the record just
            // saved.
            _client.SendToQueue<bool>("SignatureBusinessQueue", new UpdateCampaignSurveyOptionResponsesCountCommand { ItemId = campaignSurveyFormResponseToSave.ItemId });

            CampaignSurveySubmissionLeadTimelineDescriptionCommand campaignSurveySubmissionLeadTimelineDescriptionCommand;
            // Snapshot of campaign and form details that becomes the timeline event's description
            // as a JSON string.
            campaignSurveySubmissionLeadTimelineDescriptionCommand = new CampaignSurveySubmissionLeadTimelineDescriptionCommand
            {
                CampaignId = campaignSurveySubmissionCommand.CampaignId,
                CampaignName = campaign.Name,
                CampaignType = campaign.Type,
                CampaignActionType = campaign.CampaignActionType,
                DatePublished = campaign.DatePublished,
                StartDate = campaign.StartDate,
                EndDate = campaign.EndDate,
                CampaignSurveyFormId = campaignSurveySubmissionCommand.CampaignSurveyFormId,
                CampaignSurveyName = campaignSurveyForm.Name
            };
            // The event is keyed by the lead's email. EventTime is UTC turned into text with the
            // current culture's default format, unlike the local times on the saved entity.
            _client.SendToQueue<bool>("Arc.Lead.Listener", new AddEventCommand { Email = lead.Email, EventName = "SURVEY_SUBMITTED", EventSource = "ARC_BUSINESS", EventUrl = null, EventDescription = JsonConvert.SerializeObject(campaignSurveySubmissionLeadTimelineDescriptionCommand), EventTime = DateTime.UtcNow.ToString() });
            // The email goes out after the save and both queue sends, and its outcome does not
            // change the response returned.
            if (campaignSurveyForm.ImmediateNotification)
            {
                await SendEmailToNotify();
            }

            return new SaveCampaignSurveySubmissionResponse();
        }

        /// <summary>
        /// Emails the SurveySubmitted template to the caller from the security context, not to the
        /// lead, with an empty data context and the caller's language. A failed send is logged and
        /// reported as false rather than thrown.
        /// </summary>
        private async Task<bool> SendEmailToNotify()
        {
            var securityContext =  _securityContextProvider.GetSecurityContext();
            var accessToken = await GetAccessTokenToSendEmail(securityContext);

            var emailPayload = new EmailPayload()
            {
                To = securityContext.Email,
                DataContext = new Dictionary<string, string>(),
                Language = securityContext.Language,
                TemplateName = "SurveySubmitted"
            };


            var isEmailSent = await _emailService.SendAsync(emailPayload, accessToken);

            if (!isEmailSent)
            {
                _logger.LogError("Error in sending email to: {Email}", securityContext.Email);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Virtual, so a derived class can change how the token is obtained; the token is created
        /// for the admin of the caller's tenant.
        /// </summary>
        public virtual async Task<string> GetAccessTokenToSendEmail(SecurityContext securityContext)
        {
            return await _accessTokenProvider.CreateForTenantAdminAsync(securityContext.TenantId);
        }
    }
}
