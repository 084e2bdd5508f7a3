/*
 * Returns the stored client secret data for an organization, but only to callers from that
 * organization. HandleAsync logs the serialized command and compares the command's OrganizationId
 * with the OrganizationId in the caller's security context. Only on a match does it ask
 * IArcBusinessRepository.GetClientSecret, whose response is returned as is.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Uam.Driver;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class GetClientSecretCommandHandler : ICommandHandler<GetClientSecretCommand, GetClientSecretResponse>
    {
        private readonly IUamServiceClient _uamServiceClient;
        private readonly ILogger<GetClientSecretCommandHandler> _logger;
        private readonly IArcBusinessRepository _repository;
        private readonly ISecurityContextProvider _securityContextProvider;

        public GetClientSecretCommandHandler(IUamServiceClient uamServiceClient, ILogger<GetClientSecretCommandHandler> logger, IArcBusinessRepository repository, ISecurityContextProvider securityContextProvider)
        {
            _uamServiceClient = uamServiceClient;
            _logger = logger;
            _repository = repository;
            _securityContextProvider = securityContextProvider;
        }

        public GetClientSecretResponse Handle(GetClientSecretCommand command)
        {
            throw new NotSupportedException();
        }

        public async Task<GetClientSecretResponse> HandleAsync(GetClientSecretCommand command)
        {
            _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
            // A mismatch returns null, not an error response, so callers must treat null as "no
            // result for this caller". The repository is not queried in that case.
            if (!command.OrganizationId.Equals(_securityContextProvider.GetSecurityContext().OrganizationId))
            {
                return null;
            }
            var response = await _repository.GetClientSecret(command);
            return response;
        }
    }
}
