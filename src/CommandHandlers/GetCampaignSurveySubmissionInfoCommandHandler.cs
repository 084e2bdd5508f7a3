/*
 * Builds summary figures for one survey form. These are the surveys sent through the campaigns
 * linked to it, the responses recorded against it, and the per-option response totals stored on
 * the form. The command's ItemId is used both to load the form and to count its responses. The
 * sent total comes from a separate query over the form's campaign ids. An unknown form
 * short-circuits to an empty response.
 */
using FluentValidation;
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class GetCampaignSurveySubmissionInfoCommandHandler : ICommandHandler<GetCampaignSurveySubmissionInfoCommand, GetCampaignSurveySubmissionInfoResponse>
    {
        private readonly Microsoft.Extensions.Logging.ILogger<GetCampaignSurveySubmissionInfoCommandHandler> _logger;
        private readonly ICampaignRepository _campaignRepository;
        private readonly GetCampaignSurveySubmissionInfoValidator _validator;

        public GetCampaignSurveySubmissionInfoCommandHandler(Microsoft.Extensions.Logging.ILogger<GetCampaignSurveySubmissionInfoCommandHandler> logger,
            ICampaignRepository campaignRepository, GetCampaignSurveySubmissionInfoValidator validator)
        {
            _logger = logger;
            _campaignRepository = campaignRepository;
            _validator = validator;
        }

        public async Task<GetCampaignSurveySubmissionInfoResponse> HandleAsync(GetCampaignSurveySubmissionInfoCommand command)
        {
            _logger.LogInformation("{DeclaringTypeFullName} - {CurrentMethodName} - Time {DateTimeNow} -For Command - {Command}",
                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, DateTime.Now, JsonConvert.SerializeObject(command));
            var validationResult = _validator.Validate(command);
            if (!validationResult.IsValid)
            {
                return new GetCampaignSurveySubmissionInfoResponse { Errors = validationResult };
            }
            _logger.LogInformation("Validated - {validationResult}", JsonConvert.SerializeObject(validationResult));

            var campaignSurvey = await _campaignRepository.GetCampaignSurveyForm(command.ItemId);
            // A missing form returns a response with every count at its default and no Errors, so
            // it looks like a form with no activity.
            if (campaignSurvey == null)
            {
                return new GetCampaignSurveySubmissionInfoResponse();
            }
            // The sent total starts at 0 and is queried only when the form lists at least one
            // campaign id. A form with null or empty CampaignIds therefore reports 0 without a
            // repository call.
            long totalSurveySent = 0;
            if (campaignSurvey.CampaignIds != null && campaignSurvey.CampaignIds.Count > 0)
            {
                totalSurveySent = await _campaignRepository.GetTotalSurveySentByArcCampaignIds(campaignSurvey.CampaignIds);
            }
            // Responses are counted by the form id from the command, whether or not the form has
            // campaign ids.
            var totalResponsesRecorded = await _campaignRepository.GetTotalResponsesRecordedBySurveyFormId(command.ItemId);

            // OptionResponses is passed through as stored on the loaded form, not recomputed here.
            return new GetCampaignSurveySubmissionInfoResponse
            {
                TotalSurveySent = totalSurveySent,
                TotalResponsesRecorded = totalResponsesRecorded,
                TotalOptionResponses = campaignSurvey.OptionResponses
            };
        }
    }
}
