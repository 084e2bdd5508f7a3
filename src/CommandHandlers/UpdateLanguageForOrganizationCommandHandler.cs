/*
 * Changes the language stored for an organization's company record. The command is logged and
 * validated synchronously through the injected IValidator. On success, its ItemId and Language are
 * written through UpdateArcCompanyLanguage.
 */
using FluentValidation;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System.Reflection;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class UpdateLanguageForOrganizationCommandHandler : ICommandHandler<UpdateLanguageForOrganizationCommand, CommandResponse>
    {
        private readonly ILogger<UpdateLanguageForOrganizationCommandHandler> _logger;
        private readonly IRequestRepository _repository;
        private readonly IValidator<UpdateLanguageForOrganizationCommand> _validator;

        public UpdateLanguageForOrganizationCommandHandler(ILogger<UpdateLanguageForOrganizationCommandHandler> logger, IRequestRepository repository, IValidator<UpdateLanguageForOrganizationCommand> validator)
        {
            _logger = logger;
            _repository = repository;
            _validator = validator;
        }

        public CommandResponse Handle(UpdateLanguageForOrganizationCommand command)
        {
            throw new NotSupportedException();
        }

        public async Task<CommandResponse> HandleAsync(UpdateLanguageForOrganizationCommand command)
        {
            _logger.LogInformation($"{MethodBase.GetCurrentMethod()!.DeclaringType!.FullName} - {MethodBase.GetCurrentMethod()!.Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");

            // An invalid command comes back as a CommandResponse wrapping the validator's result
            // and never reaches the repository.
            var validationResult = _validator.Validate(command);
            if (!validationResult.IsValid)
            {
                return new CommandResponse(validationResult);
            }

            // Nothing is read back from the repository call, so the empty CommandResponse that
            // follows signals success whenever the call completes without throwing. An exception
            // propagates to the caller.
            await _repository.UpdateArcCompanyLanguage(command.ItemId, command.Language);

            return new CommandResponse();
        }
    }
}
