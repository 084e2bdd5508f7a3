/*
 * Returns the survey form to show for a source URL. After logging and validation, it takes the
 * third-from-last path segment of FromUrl as the form id and loads that form. The form's name and
 * JSON definition are returned only when the form exists and its feedback collection status is on.
 * Otherwise the response is empty, with neither Data nor Errors set.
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
using System.Linq;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class GetCampaignSurveyCommandHandler : ICommandHandler<GetCampaignSurveyCommand, GetCampaignSurveyResponse>
    {
        private readonly Microsoft.Extensions.Logging.ILogger<GetCampaignSurveyCommandHandler> _logger;
        private readonly ICampaignRepository _campaignRepository;
        private readonly GetCampaignSurveyValidator _validator;

        public GetCampaignSurveyCommandHandler(Microsoft.Extensions.Logging.ILogger<GetCampaignSurveyCommandHandler> logger, ICampaignRepository campaignRepository, GetCampaignSurveyValidator validator)
        {
            _logger = logger;
            _campaignRepository = campaignRepository;
            _validator = validator;
        }

        public async Task<GetCampaignSurveyResponse> HandleAsync(GetCampaignSurveyCommand command)
        {
            _logger.LogInformation("{DeclaringTypeFullName} - {CurrentMethodName} - Time {DateTimeNow} -For Command - {Command}",
                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, DateTime.Now, JsonConvert.SerializeObject(command));
            var validationResult = _validator.Validate(command);
            if (!validationResult.IsValid)
            {
                return new GetCampaignSurveyResponse { Errors = validationResult };
            }
            _logger.LogInformation("Validated - {validationResult}", JsonConvert.SerializeObject(validationResult));

            // Example: splitting "https:/x/survey/abc123/view/1" on "/" gives seven segments.
            // Skipping 7 - 3 = 4 keeps ["abc123", "view", "1"], so "abc123" is the id used. A
            // trailing slash adds an empty last segment and shifts which segment is picked. With
            // fewer than three segments, Skip gets a zero or negative count and keeps them all, so
            // the first segment is used.
            string[] urlSegments = command.FromUrl.Split("/");
            string[] segmentsAfterContext = urlSegments.Skip(urlSegments.Length - 3).ToArray();

            var campaignSurveyForm = await _campaignRepository.GetCampaignSurveyForm(segmentsAfterContext[0]);

            // A form with collection switched off is treated the same as a missing one, so callers
            // cannot tell the two apart from the response.
            if (campaignSurveyForm == null || !campaignSurveyForm.FeedbackCollectionStatus)
            {
                return new GetCampaignSurveyResponse();
            }

            // Only the name and the JSON form definition are exposed, not the rest of the stored
            // form.
            var data = new CampaignSurveyFormData
            {
                Name = campaignSurveyForm.Name,
                JsonFormData = campaignSurveyForm.JsonFormData
            };

            return new GetCampaignSurveyResponse
            {
                Data = data
            };
        }
    }
}
