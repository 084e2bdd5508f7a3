/*
 * Creates a client secret for the target named by the command's Id. HandleAsync logs the
 * serialized command and builds the secret from the fixed prefix "Slz" plus a random string from
 * IClientSecretGenerator. It looks up the calling user's role in the repository, using the user id
 * from the security context. Id, secret, role and tags then go to GenerateClientSecret, whose
 * response is returned unchanged.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Uam.Driver;
using System;
using System.Reflection;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class ClientSecretCommandHandler : ICommandHandler<ClientSecretCommand, ClientSecretResponse>
    {
        private readonly IUamServiceClient _uamServiceClient;
        private readonly ILogger<ClientSecretCommandHandler> _logger;
        private readonly IRequestRepository _requestRepository;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly IClientSecretGenerator _clientSecretGenerator;

        public ClientSecretCommandHandler(IUamServiceClient uamServiceClient, ILogger<ClientSecretCommandHandler> logger, IRequestRepository requestRepository, ISecurityContextProvider securityContextProvider, IClientSecretGenerator clientSecretGenerator)
        {
            _uamServiceClient = uamServiceClient;
            _logger = logger;
            _requestRepository = requestRepository;
            _securityContextProvider = securityContextProvider;
            _clientSecretGenerator = clientSecretGenerator;
        }

        /// <summary>
        /// Always throws; the command is only handled asynchronously.
        /// </summary>
        public ClientSecretResponse Handle(ClientSecretCommand command)
        {
            throw new NotSupportedException();
        }

        public async Task<ClientSecretResponse> HandleAsync(ClientSecretCommand command)
        {
            _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
            // The prefix is added before the repository sees the value, so every secret passed to
            // GenerateClientSecret starts with it. A new random part is drawn on each call.
            var clientSecret = "Slz" + _clientSecretGenerator.GenerateRandomString();
            // The role comes from the caller's own user id, not from the command. The same command
            // sent by different users can therefore pass different roles to GenerateClientSecret.
            var role = await _requestRepository.GetRoleOfAUser(_securityContextProvider.GetSecurityContext().UserId);
            var response = await _requestRepository.GenerateClientSecret(command.Id, clientSecret, role, command.Tags);
            return response;
        }
    }
}
