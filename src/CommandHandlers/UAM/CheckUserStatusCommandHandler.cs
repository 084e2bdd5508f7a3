/*
 * Reports whether the person behind a login link is active in a given organization. A missing link
 * id or organization id, or a link that resolves to no person id, produces a response carrying one
 * error message and no repository status check. Otherwise the link is resolved to a person id and
 * the repository's activity check for that person and organization becomes Success.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.UAM
{
    public class CheckUserStatusCommandHandler : ICommandHandler<CheckUserStatusCommand, CheckUserStatusResponse>
    {
        private readonly ILogger<CheckUserStatusCommandHandler> _logger;
        private readonly IRequestRepository _requestRepository;

        public CheckUserStatusCommandHandler(
            ILogger<CheckUserStatusCommandHandler> logger,
            IRequestRepository requestRepository)
        {
            _logger = logger;
            _requestRepository = requestRepository;
        }

        public CheckUserStatusResponse Handle(CheckUserStatusCommand command)
        {
            return HandleAsync(command).GetAwaiter().GetResult();
        }

        public async Task<CheckUserStatusResponse> HandleAsync(CheckUserStatusCommand command)
        {
            // Both ids are needed for the two repository calls below, so either being null ends
            // the request before any lookup.
            if (command.LinkId == null || command.OrganizationId == null)
            {
                _logger.LogError($"Check User from logInLink: LinkId Or OrganizationId cannot be null --- command: {JsonConvert.SerializeObject(command)}");
                return new CheckUserStatusResponse()
                {
                    Errors = new string[] { "LinkId Or OrganizationId cannot be null" }
                };
            }
            string personId = await _requestRepository.GetPersonIdFromLogInLinks(command.LinkId);
            // An empty or whitespace id is treated the same as a missing link.
            if (String.IsNullOrWhiteSpace(personId))
            {
                _logger.LogError($"Check User from logInLink: Item not found in LogInLinks --- command: {JsonConvert.SerializeObject(command)}");
                return new CheckUserStatusResponse()
                {
                    Errors = new string[] { "Item not found in LogInLinks" }
                };
            }
            bool status = await _requestRepository.CheckIsUserActive(personId, command.OrganizationId);

            // Errors stays unset here, so a false Success means an inactive user rather than a
            // failed lookup.
            return new CheckUserStatusResponse { Success = status };
        }
    }
}
