/*
 * Lists survey forms that match the command's filter, along with a total count. A null command or
 * a blank filter returns an empty response without querying. Otherwise each form returned by the
 * repository is projected onto a response item. The item carries the form's id, name, creation
 * date, status, JSON definition, immediate-notification flag and feedback-collection flag.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class GetCampaignSurveysCommandHandler : ICommandHandler<GetCampaignSurveysCommand, GetCampaignSurveysResponse>
    {
        private readonly Microsoft.Extensions.Logging.ILogger<GetCampaignSurveysCommandHandler> _logger;
        private readonly ICampaignRepository _campaignRepository;

        public GetCampaignSurveysCommandHandler(Microsoft.Extensions.Logging.ILogger<GetCampaignSurveysCommandHandler> logger, ICampaignRepository campaignRepository)
        {
            _logger = logger;
            _campaignRepository = campaignRepository;
        }

        public async Task<GetCampaignSurveysResponse> HandleAsync(GetCampaignSurveysCommand command)
        {
            _logger.LogInformation("{DeclaringTypeFullName} - {CurrentMethodName} - Time {DateTimeNow} -For Command - {Command}",
                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, DateTime.Now, JsonConvert.SerializeObject(command));

            var response = new GetCampaignSurveysResponse();

            // Whitespace-only filters count as blank. The early return leaves TotalCount at its
            // default and Data unset, rather than an empty list.
            if (command == null || string.IsNullOrWhiteSpace(command.Filter))
            {
                return response;
            }

            // The repository returns the forms and the total count as one tuple. The total is
            // passed through unchanged and can differ from the number of forms in the list.
            var (surveyForms, totalCount) = await _campaignRepository.GetCampaignSurveyForms(command);

            var responseData = new List<CampaignSurveyResponseData>();
            // Fields are copied one by one. A new field on the stored form will not reach callers
            // unless it is added to this projection.
            foreach (var surveyForm in surveyForms)
            {
                responseData.Add(new CampaignSurveyResponseData
                {
                    ItemId = surveyForm.ItemId,
                    Name = surveyForm.Name,
                    CreateDate = surveyForm.CreateDate,
                    Status = surveyForm.Status,
                    JsonFormData = surveyForm.JsonFormData,
                    ImmediateNotification = surveyForm.ImmediateNotification,
                    FeedbackCollectionStatus = surveyForm.FeedbackCollectionStatus
                });
            }

            // Both values are set on the same response instance created before the filter check.
            response.TotalCount = totalCount;
            response.Data = responseData;

            return response;
        }
    }
}
