/*
 * Replaces the additional-attribute placeholders in the campaign configuration with those in the
 * command. The command is validated first. The current placeholders are then loaded and stripped
 * of every key under the AdditionalAttributes. prefix, merged with the command's entries under
 * that prefix, and written back in one call. Validation and save failures come back as an Error
 * string rather than an exception.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class SaveCampaignTemplatePlaceholdersCommandHandler : ICommandHandler<SaveCampaignTemplatePlaceholdersCommand, SaveCampaignTemplatePlaceholdersResponse>
    {
        private readonly ILogger<SaveCampaignTemplatePlaceholdersCommandHandler> _logger;
        private readonly ICampaignRepository _campaignRepository;
        private readonly SaveCampaignTemplatePlaceholdersValidator _validator;

        public SaveCampaignTemplatePlaceholdersCommandHandler(ILogger<SaveCampaignTemplatePlaceholdersCommandHandler> logger, ICampaignRepository campaignRepository, SaveCampaignTemplatePlaceholdersValidator validator)
        {
            _logger = logger;
            _campaignRepository = campaignRepository;
            _validator = validator;
        }

        public async Task<SaveCampaignTemplatePlaceholdersResponse> HandleAsync(SaveCampaignTemplatePlaceholdersCommand command)
        {
            _logger.LogInformation("{DeclaringTypeFullName} - {CurrentMethodName} - Time {DateTimeNow} -For Command - {Command}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, DateTime.Now, JsonConvert.SerializeObject(command));

            var validationResult = _validator.Validate(command);

            // Each validation failure is joined with "; " into a single Error, and in that case
            // the repository is not called.
            if (!validationResult.IsValid)
            {
                return new SaveCampaignTemplatePlaceholdersResponse
                {
                    Error = string.Join("; ", validationResult.Errors)
                };
            }
            _logger.LogInformation("Validated - {validationResult}", JsonConvert.SerializeObject(validationResult));
            // Filtering out the prefixed keys means stored attributes absent from the command are
            // deleted. With stored keys FirstName and AdditionalAttributes.Dept and a command
            // holding only Team, the saved set is FirstName and AdditionalAttributes.Team.
            var placeholders = (await _campaignRepository.GetCampaignConfig(null)).PlaceHolders.Where(placeholder => !placeholder.Key.StartsWith("AdditionalAttributes.")).ToDictionary(placeholder => placeholder.Key, placeholder => placeholder.Value);

            foreach (var (key, value) in command.Placeholders)
            {
                var phKey = $"AdditionalAttributes.{key}";
                // The update branch overwrites instead of throwing when a prefixed key is met a
                // second time.
                if (placeholders.ContainsKey(phKey))
                    placeholders[phKey] = value;
                else
                    placeholders.Add(phKey, value);
            }

            // A false result from the save becomes a fixed Error message; the merged set is not
            // returned either way.
            if (!await _campaignRepository.SetPlaceHoldersOfCampaignConfig(null, placeholders))
            {
                return new SaveCampaignTemplatePlaceholdersResponse()
                {
                    Error = "Failed to save campaign template placeholders"
                };
            }

            return new SaveCampaignTemplatePlaceholdersResponse();
        }
    }
}
