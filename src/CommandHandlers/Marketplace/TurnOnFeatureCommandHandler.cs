/*
 * Asks TurningOnFeaturesService to turn on a feature for the command and turns its true or false
 * answer into a CommandResponse.
 */
using System;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices.Marketplace;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Marketplace
{
    public class TurnOnFeatureCommandHandler : ICommandHandler<TurnOnFeatureCommand, CommandResponse>
    {
        private readonly ILogger<TurnOnFeatureCommandHandler> _logger;
        private readonly TurningOnFeaturesService _turningOnFeaturesService;

        public TurnOnFeatureCommandHandler(ILogger<TurnOnFeatureCommandHandler> logger, TurningOnFeaturesService turningOnFeaturesService)
        {
            _logger = logger;
            _turningOnFeaturesService = turningOnFeaturesService;
        }

        public CommandResponse Handle(TurnOnFeatureCommand command)
        {
            return HandleAsync(command).Result;
        }

        public async Task<CommandResponse> HandleAsync(TurnOnFeatureCommand command)
        {
            // The command is logged after serialization with System.Text.Json.
            _logger.LogInformation($"{MethodBase.GetCurrentMethod()?.DeclaringType?.FullName} - {MethodBase.GetCurrentMethod()?.Name} - Time {DateTime.Now} -For Command - {JsonSerializer.Serialize(command)}");


            var turnedOn = await _turningOnFeaturesService.TurnOnAFeature(command);

            // Success gives an empty response; failure is reported as a single validation failure
            // on property "Error" with a fixed message, so no detail from the service reaches the
            // caller.
            return turnedOn
                ? new CommandResponse()
                : new CommandResponse(new ValidationResult(new []{new ValidationFailure("Error","Failed to turn on features")}));

        }




    }
}
