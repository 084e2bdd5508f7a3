/*
 * Returns the repository's UserOrgAvailablityChecker result for the command's UserName and
 * OrganizationId after logging the command as JSON; no validation or mapping happens here.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.TenDays;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System.Reflection;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class UserOrgAvailablityCommandHandler : ICommandHandler<UserOrgAvailablityCommand, UserOrgAvailablityResponse>
    {
        private readonly IArcBusinessRepository _arcBusinessRepository;
        private readonly ILogger<SetSignatoriesCommandHandler> _logger;
        private readonly ISecurityContextProvider _securityContextProvider;
        public UserOrgAvailablityCommandHandler(ISecurityContextProvider securityContextProvider,
            IArcBusinessRepository arcBusinessRepository,
            ILogger<SetSignatoriesCommandHandler> logger)
        {
            _securityContextProvider = securityContextProvider;
            _arcBusinessRepository = arcBusinessRepository;
            _logger = logger;
        }


        /// <summary>
        /// Synchronous handling throws NotSupportedException; only HandleAsync serves this command.
        /// </summary>
        public UserOrgAvailablityResponse Handle(UserOrgAvailablityCommand command)
        {
            throw new NotSupportedException();
        }

        public async Task<UserOrgAvailablityResponse> HandleAsync(UserOrgAvailablityCommand command)
        {
            _logger.LogInformation($"{MethodBase.GetCurrentMethod()!.DeclaringType!.FullName} - {MethodBase.GetCurrentMethod()!.Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");

            // Unlike the IGB2B handler, the organization comes from the command rather than the
            // security context, so the caller chooses which organization is checked.
            return await _arcBusinessRepository.UserOrgAvailablityChecker(command.UserName, command.OrganizationId);
        }
    }
}
