/*
 * Looks up users for e-signature by filter, but only after three guard checks. Each failed check
 * returns a new, default response rather than an error, so callers cannot tell a rejected request
 * from an empty result. When all checks pass, the whole command goes to the repository and its
 * response is returned as is.
 */
using System;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.UltimateCampaign;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class GetUsersForEsignatureCommandHandler : ICommandHandler<GetUsersForEsignatureCommand, GetUsersForEsignatureResponse>
    {
        private readonly ILogger<GetUsersForEsignatureCommandHandler> _logger;
        private IESingatureRepository _eSingatureRepository;
        private ISecurityContextProvider _securityContextProvider;
        public GetUsersForEsignatureCommandHandler(ILogger<GetUsersForEsignatureCommandHandler> logger, IESingatureRepository eSingatureRepository, ISecurityContextProvider securityContextProvider)
        {
            _logger = logger;
            _eSingatureRepository = eSingatureRepository;
            _securityContextProvider = securityContextProvider;
        }

        public async Task<GetUsersForEsignatureResponse> HandleAsync(GetUsersForEsignatureCommand command)
        {
            _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonSerializer.Serialize(command)}");

            // The organization is taken from the caller's security context, not from the command;
            // a null, empty or whitespace-only id stops here.
            if (string.IsNullOrWhiteSpace(_securityContextProvider.GetSecurityContext().OrganizationId))
            {
                return new GetUsersForEsignatureResponse();
            }

            if (command.Filter == null)
            {
                return new GetUsersForEsignatureResponse();
            }

            // At least one of email or display name must be non-empty. These checks use
            // IsNullOrEmpty, so a whitespace-only value still passes on to the repository.
            if (string.IsNullOrEmpty(command.Filter.Email) && string.IsNullOrEmpty(command.Filter.DisplayName))
            {
                return new GetUsersForEsignatureResponse();
            }

            return (await _eSingatureRepository.GetUsersForEsignature(command));
        }
    }
}
