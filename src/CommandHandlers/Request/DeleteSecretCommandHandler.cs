/*
 * Deletes a client secret by id through the request repository and returns the repository's
 * response unchanged. A null command or an empty id is rejected with a failed response before
 * anything is logged or deleted.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Request
{
    public class DeleteSecretCommandHandler : ICommandHandler<DeleteSecretCommand, ClientSecretResponse>
    {
        private readonly ILogger<DeleteSecretCommandHandler> _logger;
        private readonly IRequestRepository _requestRepository;

        public DeleteSecretCommandHandler(ILogger<DeleteSecretCommandHandler> logger, IRequestRepository requestRepository)
        {
            _logger = logger;
            _requestRepository = requestRepository;
        }

        public ClientSecretResponse Handle(DeleteSecretCommand command)
        {
            // Blocks the calling thread on the async path, so any exception reaches this caller
            // wrapped in an AggregateException.
            return HandleAsync(command).Result;
        }

        public async Task<ClientSecretResponse> HandleAsync(DeleteSecretCommand command)
        {
            // Both a missing command and an empty id produce the same failure message, and the
            // repository is not called.
            if (command == null || string.IsNullOrEmpty(command.Id))
            {
                return new ClientSecretResponse(false, "ClientId can't be empty");
            }
            
            _logger.LogInformation("{FullName} - {Name} - Time {DateTimeNow} -For Command - {RequestCommand}",
                MethodBase.GetCurrentMethod()?.DeclaringType?.FullName, MethodBase.GetCurrentMethod()?.Name,
                DateTime.Now, JsonConvert.SerializeObject(command));

            var result = await _requestRepository.DeleteClientSecret(command.Id);

            return result;
        }
    }
}
