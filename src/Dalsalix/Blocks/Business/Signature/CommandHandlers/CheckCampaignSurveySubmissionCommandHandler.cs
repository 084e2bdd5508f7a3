/*
 * Checks whether a survey submission link points at a campaign, an open survey form and a lead
 * that all exist, and whether a response for that combination is already stored. HandleAsync
 * validates the command and takes the last three path segments of FromUrl as the form, campaign
 * and lead ids. It then looks each one up through the campaign repository in that order and
 * returns at the first miss. It returns a response with no Error set only when every lookup,
 * including the stored response, finds something.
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

namespace Dalsalix.Blocks.Business.Signature.CommandHandlers
{
    public class CheckCampaignSurveySubmissionCommandHandler : ICommandHandler<CheckCampaignSurveySubmissionCommand, CheckCampaignSurveySubmissionResponse>
    {        
        private readonly ILogger<CheckCampaignSurveySubmissionCommandHandler> _logger;

        private readonly ICampaignRepository _campaignRepository;
        private readonly CheckCampaignSurveySubmissionValidator _validator;

       
        public CheckCampaignSurveySubmissionCommandHandler(ILogger<CheckCampaignSurveySubmissionCommandHandler> logger, ICampaignRepository campaignRepository, CheckCampaignSurveySubmissionValidator validator)
        {            
            _logger = logger;
            _campaignRepository=campaignRepository;
            _validator = validator;
        }
        /// <summary>
        /// Only the asynchronous path is implemented, and calling this always throws.
        /// </summary>
        public CheckCampaignSurveySubmissionResponse Handle(CheckCampaignSurveySubmissionCommand command)
        {
            throw new NotSupportedException();
        }
        public async Task<CheckCampaignSurveySubmissionResponse> HandleAsync(CheckCampaignSurveySubmissionCommand command)
        {

            // Logs the whole command serialized as JSON, so whatever FromUrl carries appears in
            // the log.
            _logger.LogInformation(
                   "{DeclaringTypeFullName} - {CurrentMethodName} - Time {DateTimeNow} -For Command - {Command}",
                   System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!.FullName,
                   System.Reflection.MethodBase.GetCurrentMethod()!.Name,
                   DateTime.Now,
                   JsonConvert.SerializeObject(command));

            var validationResult = _validator.Validate(command);
            if (!validationResult.IsValid)
            {
                // Validation errors are joined with "; " into a single Error string, and no
                // lookups run.
                return new CheckCampaignSurveySubmissionResponse { Error = string.Join("; ", validationResult.Errors) };
            }

            _logger.LogInformation("Validated - {validationResult}", JsonConvert.SerializeObject(validationResult));
            string currentUrl = command.FromUrl;

            string[] urlSegments = currentUrl.Split("/");
            // Keeps the last three segments. For a FromUrl ending in /F/C/L this gives [F, C, L],
            // so index 0 is the survey form id, 1 the campaign id and 2 the lead id. A trailing
            // slash adds an empty last segment and shifts every id by one.
            string[] idsFromUrl = urlSegments.Skip(urlSegments.Length - 3).ToArray();

            var campaign = await _campaignRepository.GetArcCampaign(idsFromUrl[1]);
            if (campaign == null)
            {
                // Each failed lookup returns the same generic message, so the caller cannot tell
                // which one failed.
                return new CheckCampaignSurveySubmissionResponse { Error = "An error has been occurred." };
            }
            CampaignSurveyForm campaignSurveyForm = await _campaignRepository.GetCampaignSurveyForm(idsFromUrl[0]);
            if (campaignSurveyForm == null)
            {
                return new CheckCampaignSurveySubmissionResponse { Error = "An error has been occurred." };
            }
            // A form that exists but has FeedbackCollectionStatus false is treated like a missing
            // one.
            if (!campaignSurveyForm.FeedbackCollectionStatus)
                return new CheckCampaignSurveySubmissionResponse { Error = "An error has been occurred." };

            ArcLeadAndTimeLine arcLeadAndTimeLineEntity = await _campaignRepository.GetArcLeadAndTimeLine(idsFromUrl[2]);
            
            if (arcLeadAndTimeLineEntity == null)
            {
                return new CheckCampaignSurveySubmissionResponse { Error = "An error has been occurred." };
            }
            CampaignSurveySubmissionCommand campaignSurveySubmissionCommand = new CampaignSurveySubmissionCommand { CampaignId = idsFromUrl[1], CampaignSurveyFormId = idsFromUrl[0], LeadId = idsFromUrl[2] };
            var campaignSurveyFormResponse = await _campaignRepository.GetCampaignSurveyFormResponse(campaignSurveySubmissionCommand);
            // Here a missing stored response is the failure case, and an existing one lets the
            // check succeed.
            if (campaignSurveyFormResponse == null)
            {
                return new CheckCampaignSurveySubmissionResponse { Error = "An error has been occurred." };
            }

            return new CheckCampaignSurveySubmissionResponse();
        }
    }
}
