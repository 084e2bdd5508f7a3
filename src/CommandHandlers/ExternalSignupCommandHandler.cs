/*
 * Runs an external signup. The whole command is logged as JSON and validated synchronously, and a
 * valid command goes to IExternalSignupService.Process, which reports a message and a success
 * flag. The flag chooses between an empty CommandResponse and one that wraps a single validation
 * failure.
 */
using FluentValidation;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System.Reflection;


namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class ExternalSignupCommandHandler : ICommandHandler<ExternalSignupCommand, CommandResponse>
    {
        private readonly ILogger<ExternalSignupCommandHandler> _logger;
        private readonly IValidator<ExternalSignupCommand> _validator;
        private readonly IExternalSignupService _service;

        public ExternalSignupCommandHandler(ILogger<ExternalSignupCommandHandler> logger, IValidator<ExternalSignupCommand> validator, IExternalSignupService service)
        {
            _logger = logger;
            _validator = validator;
            _service = service;
        }

        /// <summary>
        /// Synchronous handling is not supported and throws; callers must use HandleAsync.
        /// </summary>
        public CommandResponse Handle(ExternalSignupCommand command)
        {
            throw new NotSupportedException();
        }

        public async Task<CommandResponse> HandleAsync(ExternalSignupCommand command)
        {
            _logger.LogInformation($"{MethodBase.GetCurrentMethod()!.DeclaringType!.FullName} - {MethodBase.GetCurrentMethod()!.Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");

            // A failed validation returns the validator's own result, so the service is never
            // called with an invalid command.
            var validationResult = _validator.Validate(command);
            if (!validationResult.IsValid)
            {
                return new CommandResponse(validationResult);
            }

            (string message, bool success) = await _service.Process(command);

            _logger.LogInformation($"Result of ExternalSignupCommandHandler -- message -- {message} -- success -- {success}");

            if (success)
            {
                return new CommandResponse();
            }

            // Service failure is reported in the same shape as a validation error, under the
            // property name "Error". A null, empty or whitespace-only message from the service is
            // replaced with the generic retry text, so this branch always carries readable text.
            return new CommandResponse(
                new FluentValidation.Results.ValidationResult(new[]
                {
                    new FluentValidation.Results.ValidationFailure("Error", string.IsNullOrWhiteSpace(message) ?  "Process failed. Try again" : message)
                }));
        }
    }
}
