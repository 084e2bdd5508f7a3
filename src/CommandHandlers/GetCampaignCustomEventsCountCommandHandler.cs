/*
 * Handles a request for a campaign's custom event counts. It logs the incoming command as JSON and
 * checks it with the injected validator. A failing check returns a response that carries the
 * validation result instead of data. Only a valid command reaches the repository, and the counts
 * it returns become the response data.
 */
using FluentValidation;
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class GetCampaignCustomEventsCountCommandHandler : ICommandHandler<GetCampaignCustomEventsCountCommand, GetCampaignCustomEventsCountResponse>
    {
        private readonly Microsoft.Extensions.Logging.ILogger<GetCampaignCustomEventsCountCommandHandler> _logger;
        private readonly ICampaignRepository _campaignRepository;
        private readonly GetCampaignCustomEventsCountValidator _validator;

        public GetCampaignCustomEventsCountCommandHandler(Microsoft.Extensions.Logging.ILogger<GetCampaignCustomEventsCountCommandHandler> logger, ICampaignRepository campaignRepository, GetCampaignCustomEventsCountValidator validator)
        {
            _logger = logger;
            _campaignRepository = campaignRepository;
            _validator = validator;
        }

        public async Task<GetCampaignCustomEventsCountResponse> HandleAsync(GetCampaignCustomEventsCountCommand command)
        {
            _logger.LogInformation("{DeclaringTypeFullName} - {CurrentMethodName} - Time {DateTimeNow} -For Command - {Command}",
                MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, DateTime.Now, JsonConvert.SerializeObject(command));
            // Validation runs before any repository call. An invalid command gets a response with
            // only Errors set, leaving Data at its default, so callers should check Errors before
            // reading Data.
            var validationResult = _validator.Validate(command);
            if (!validationResult.IsValid)
            {
                return new GetCampaignCustomEventsCountResponse { Errors = validationResult };
            }
            // The validation result is serialized into the log only on the success path.
            _logger.LogInformation("Validated - {validationResult}", JsonConvert.SerializeObject(validationResult));

            // The repository's enumerable is copied into a new list, so the response holds a
            // materialized collection.
            var campaignCustomEvents = new List<CampaignCustomEventCount>(await _campaignRepository.GetCampaignCustomEventsCount(command));

            return new GetCampaignCustomEventsCountResponse
            {
                Data = campaignCustomEvents
            };
        }
    }
}
