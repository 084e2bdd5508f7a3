/*
 * Returns survey form submissions that match the command's filter, together with a total count
 * from the repository. There is no validator here. The only guard is that a null command or a
 * blank Filter yields an empty response without a query. Otherwise the repository's tuple of
 * responses and count is placed into a new response.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class GetCampaignSurveySubmissionsCommandHandler : ICommandHandler<GetCampaignSurveySubmissionsCommand, GetCampaignSurveySubmissionsResponse>
    {
        private readonly Microsoft.Extensions.Logging.ILogger<GetCampaignSurveySubmissionsCommandHandler> _logger;
        private readonly ICampaignRepository _campaignRepository;

        public GetCampaignSurveySubmissionsCommandHandler(Microsoft.Extensions.Logging.ILogger<GetCampaignSurveySubmissionsCommandHandler> logger,
            ICampaignRepository campaignRepository)
        {
            _logger = logger;
            _campaignRepository = campaignRepository;
        }

        public async Task<GetCampaignSurveySubmissionsResponse> HandleAsync(GetCampaignSurveySubmissionsCommand command)
        {
            // The command is logged before the null check. Json.NET serializes a null command as
            // the text null, so this line does not fail on null input.
            _logger.LogInformation("{DeclaringTypeFullName} - {CurrentMethodName} - Time {DateTimeNow} -For Command - {Command}",
                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, DateTime.Now, JsonConvert.SerializeObject(command));

            var response = new GetCampaignSurveySubmissionsResponse();

            // Whitespace-only filters count as blank. The returned response keeps TotalCount at
            // its default and Data unset.
            if (command == null || string.IsNullOrWhiteSpace(command.Filter))
            {
                return response;
            }

            var (campaignSurveyResponses, totalCount) = await _campaignRepository.GetCampaignSurveyFormResponses(command);

            // TotalCount comes straight from the repository rather than from the list length.
            // ToList materializes the returned sequence.
            return new GetCampaignSurveySubmissionsResponse
            {
                TotalCount = totalCount,
                Data = campaignSurveyResponses.ToList()
            };
        }
    }
}
