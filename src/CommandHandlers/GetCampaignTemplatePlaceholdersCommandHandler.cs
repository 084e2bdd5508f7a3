/*
 * Returns the campaign template placeholders whose names begin with the AdditionalAttributes
 * prefix. It loads the campaign configuration and splits each placeholder name at its dots. Name
 * and value pairs whose first part is exactly "AdditionalAttributes" are kept, and all others are
 * dropped.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class GetCampaignTemplatePlaceholdersCommandHandler : ICommandHandler<GetCampaignTemplatePlaceholdersCommand, GetCampaignTemplatePlaceholdersResponse>
    {
        private readonly Microsoft.Extensions.Logging.ILogger<GetCampaignTemplatePlaceholdersCommandHandler> _logger;
        private readonly ICampaignRepository _campaignRepository;

        public GetCampaignTemplatePlaceholdersCommandHandler(Microsoft.Extensions.Logging.ILogger<GetCampaignTemplatePlaceholdersCommandHandler> logger, ICampaignRepository campaignRepository)
        {
            _logger = logger;
            _campaignRepository = campaignRepository;
        }

        public async Task<GetCampaignTemplatePlaceholdersResponse> HandleAsync(GetCampaignTemplatePlaceholdersCommand command)
        {
            _logger.LogInformation("{DeclaringTypeFullName} - {CurrentMethodName} - Time {DateTimeNow} -For Command - {Command}",
                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, DateTime.Now, JsonConvert.SerializeObject(command));

            // The configuration is loaded with a null argument, and only its PlaceHolders
            // collection is read afterwards.
            var campaignConfig = await _campaignRepository.GetCampaignConfig(null);

            var requiredPlaceHoulders = new Dictionary<string, string>();
            // Each placeholder entry is deconstructed into its name and value, and the pairs are
            // copied into a new dictionary in the order they are enumerated.
            foreach (var (placeholderName, placeholderValue) in campaignConfig.PlaceHolders)
            {
                // Example: "AdditionalAttributes.Department" splits to a first part of
                // "AdditionalAttributes" and is kept, while "User.Name" has first part "User" and
                // is dropped. A name with no dot is its own first part, so a bare
                // "AdditionalAttributes" is also kept.
                var fields = placeholderName.Split(".");
                var prefix = fields[0];

                // The match is exact and case-sensitive, so a prefix such as
                // "additionalAttributes" is not included.
                if (prefix == "AdditionalAttributes")
                {
                    requiredPlaceHoulders.Add(placeholderName, placeholderValue);
                }
            }

            return new GetCampaignTemplatePlaceholdersResponse
            {
                Data = requiredPlaceHoulders
            };
        }
    }
}
