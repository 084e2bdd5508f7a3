/*
 * Shares an entity and, on success, queues an email about the share. HandleAsync logs the command
 * and runs EntityShareCommandValidator asynchronously. An invalid command returns its errors
 * wrapped in a CommandResponse; otherwise ShareEntityService.Execute performs the share. A true
 * result enqueues a SendShareEntityEmailCommand on "SignatureBusinessQueue" with the language
 * fixed to "en-US". The boolean result maps to 200 OK or 400 BadRequest.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Arc.Entities.ArcShareService;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class EntityShareCommandHandler : ICommandHandler<EntityShareCommand, CommandResponse>
    {
        private readonly ILogger<EntityShareCommandHandler> _logger;
        private readonly ShareEntityService _shareEntityService;
        private readonly EntityShareCommandValidator _entityShareCommandValidator;
        private readonly IServiceClient _serviceClient;

        public EntityShareCommandHandler(ILogger<EntityShareCommandHandler> logger, ShareEntityService shareEntityService, EntityShareCommandValidator entityShareCommandValidator, IServiceClient serviceClient
            )
        {
            _logger = logger;
            _shareEntityService = shareEntityService;
            _entityShareCommandValidator = entityShareCommandValidator;
            _serviceClient = serviceClient;
        }

        public CommandResponse Handle(EntityShareCommand command)
        {
            throw new NotSupportedException();
        }

        public async Task<CommandResponse> HandleAsync(EntityShareCommand command)
        {
            _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
            var validationResponse = await _entityShareCommandValidator.ValidateAsync(command);
            if (!validationResponse.IsValid)
            {
                // Invalid input returns before Execute runs, so nothing is shared and no email is
                // queued.
                return new CommandResponse(validationResponse);
            }

            var result = await _shareEntityService.Execute(command);

            if (result)
            {
                var emailCommand = new SendShareEntityEmailCommand { EntityShareCommand = command, Language = "en-US" };
                // The email is requested only after the share succeeded. The send is neither
                // awaited nor checked, so the status returned below depends only on the share
                // result, not on the queue.
                _serviceClient.SendToQueue<bool>("SignatureBusinessQueue", emailCommand);
            }
            _logger.LogInformation($"Result response - {result}");
            return new CommandResponse
            {
                HttpStatusCode = result ? HttpStatusCode.OK : HttpStatusCode.BadRequest,
            };
        }
    }
}
