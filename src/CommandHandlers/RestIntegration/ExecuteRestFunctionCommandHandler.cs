/*
 * Turns a validated ExecuteRestFunctionCommand into one queued integration message. The stored
 * function named by FunctionId is loaded and converted, then given a fresh message id, the
 * caller's correlation id and, optionally, the caller's payload. Invalid commands stop at the
 * validator and enqueue nothing. Success here means only that the message was handed to the
 * integration client.
 */
using System.Reflection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using Dalsalix.Ecap.RestIntegration.Driver;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.RestIntegration
{
    /// <summary>
    /// Runs a stored rest function: the validated command's function becomes an integration
    /// message, with the caller's correlation id and payload, on the integration worker's queue.
    /// The result is read back later by GetResultQuery under the same correlation id.
    /// </summary>
    public class ExecuteRestFunctionCommandHandler : ICommandHandler<ExecuteRestFunctionCommand, CommandResponse>
    {
        private readonly IFunctionsRepository _functionsRepository;
        private readonly IEcapSyatemIntegrationServiceClient _integrationServiceClient;
        private readonly ExecuteRestFunctionCommandValidator _validator;
        private readonly ILogger<ExecuteRestFunctionCommandHandler> _logger;

        public ExecuteRestFunctionCommandHandler(IFunctionsRepository functionsRepository, IEcapSyatemIntegrationServiceClient integrationServiceClient,
            ExecuteRestFunctionCommandValidator validator, ILogger<ExecuteRestFunctionCommandHandler> logger)
        {
            _functionsRepository = functionsRepository;
            _integrationServiceClient = integrationServiceClient;
            _validator = validator;
            _logger = logger;
        }

        public async Task<CommandResponse> HandleAsync(ExecuteRestFunctionCommand command)
        {
            _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
            // An invalid command returns a CommandResponse built from the validation result, and
            // nothing is queued.
            var validationResult = await _validator.ValidateAsync(command);
            if (!validationResult.IsValid)
                return new CommandResponse(validationResult);

            var integrationMessage = (await _functionsRepository.GetRestFunctionAsync(command.FunctionId)).ToIntegrationMessage();
            // Each call gets a new message id, so executing the same function twice yields two
            // distinct messages.
            integrationMessage.MessageId = Guid.NewGuid().ToString();
            // The correlation id is taken from the caller, not generated. Two calls with the same
            // id share it.
            integrationMessage.MessageCoRrelationId = command.MessageCoRrelationId;
            // A blank or whitespace payload keeps the payload stored with the function. Only a
            // non-blank one replaces it.
            if (!string.IsNullOrWhiteSpace(command.Payload))
                integrationMessage.Payload = command.Payload;
            // This is called without awaiting a result. The empty CommandResponse reports that the
            // message was handed over, not the outcome of the function.
            _integrationServiceClient.EnqueueIntegrationMessage(integrationMessage);
            return new CommandResponse();
        }
    }
}
