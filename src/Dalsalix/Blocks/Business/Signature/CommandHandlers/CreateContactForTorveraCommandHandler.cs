/*
 * Validates a create-contact command and, only when validation passes, logs the serialized command
 * and hands it to the contact service, which creates the lead and supplies the result. A failed
 * validation returns false without calling the service, so a rejected command looks the same as a
 * failed creation. Only HandleAsync does any work; the synchronous Handle throws.
 */
#region Using Directives
using Newtonsoft.Json;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Genesis.Framework.Services;
#endregion

namespace Dalsalix.Blocks.Business.Signature.CommandHandlers
{    
    public class CreateContactForTorveraCommandHandler : ICommandHandler<CreateContactForTorveraCommand, bool>
    {
        private readonly ILogger<CreateContactForTorveraCommandHandler> _logger;
        private readonly CreateContactForTorveraValidator _createContactForTorveraValidator;
        private  readonly CreateContactForTorveraService createContactForTorveraService;

        public CreateContactForTorveraCommandHandler(ILogger<CreateContactForTorveraCommandHandler> logger, CreateContactForTorveraValidator createContactForTorveraValidator, CreateContactForTorveraService createContactForTorveraService)
        {
            _logger = logger;
            _createContactForTorveraValidator = createContactForTorveraValidator;
            this.createContactForTorveraService = createContactForTorveraService;
        }

        public bool Handle(CreateContactForTorveraCommand command)
        {
            throw new NotImplementedException();
        }

        public async Task<bool> HandleAsync(CreateContactForTorveraCommand command)
        {
            // Validation runs synchronously and its individual errors are discarded; only IsValid
            // decides which branch runs.
            if (_createContactForTorveraValidator.Validate(command).IsValid
               )
            {
                _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
                return await createContactForTorveraService.CreateTorveraLead(command);
            }

            // Task.FromResult wraps the constant so the invalid case returns through the same
            // awaited shape as the valid one.
            return await Task.FromResult(false);

        }
    }
}
