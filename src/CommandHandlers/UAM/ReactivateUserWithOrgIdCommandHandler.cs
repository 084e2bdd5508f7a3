/*
 * Forwards a reactivation request on behalf of the organization named in the command. It builds a
 * separate security context that carries the caller's tenant and user id, a single companyadmin
 * role and the command's OrganizationId, then queues a ReactivateUserCommand with that context
 * attached. If the queued command reaches ReactivateUserCommandHandler, that handler's
 * organization check compares against this OrganizationId rather than the caller's own. The
 * response is an immediate empty success and does not report the outcome of the queued work.
 */
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Uam.Commands;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.UAM
{
    public class ReactivateUserWithOrgIdCommandHandler : ICommandHandler<ReactivateUserWithOrgIdCommand, CommandResponse>
    {
        private readonly ILogger<ReactivateUserWithOrgIdCommandHandler> _logger;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly IServiceClient _serviceClient;

        public ReactivateUserWithOrgIdCommandHandler(ILogger<ReactivateUserWithOrgIdCommandHandler> logger,
            ISecurityContextProvider securityContextProvider,
            IServiceClient serviceClient)
        {
            _logger = logger;
            _securityContextProvider = securityContextProvider;
            _serviceClient = serviceClient;
        }

        public CommandResponse Handle(ReactivateUserWithOrgIdCommand command)
        {
            return HandleAsync(command).Result;
        }

        public async Task<CommandResponse> HandleAsync(ReactivateUserWithOrgIdCommand command)
        {
            _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
            var securityContext = _securityContextProvider.GetSecurityContext();
            // Apart from the caller's TenantId and UserId and the command's OrganizationId in the
            // last position, every argument is a fixed literal, and the role list holds only
            // companyadmin.
            var securityContext1 = new SecurityContext(
                    "no-name",
                    new[] { "companyadmin" },
                    securityContext.TenantId,
                    string.Empty,
                    true,
                    true,
                    "no-name",
                    securityContext.UserId,
                    "about:blank",
                    "no-name",
                    "332F7161-674A-4096-A79B-3A6F84CE957F",
                    "about@something.com",
                    "en-US",
                    "no-number",
                    "123701af-7937-4234-91d1-6fba84027566",
                    new Uri("abut:blank"),
                    "v0",
                    false,
                    string.Empty,
                    false,
                    DateTime.MinValue,
                    "en-US",
                    string.Empty,
                    command.OrganizationId);
            // Only ItemId is carried over; the target organization travels in the attached
            // security context, not in the command.
            var command1 = new ReactivateUserCommand
            {
                ItemId = command.ItemId
            };
            // Uses a different queue name from the SignatureBusinessQueue used by the other
            // handlers, and passes the constructed context as the third argument instead of the
            // caller's.
            _serviceClient.SendToQueue<CommandResponse>("Signature.Business.Notification", command1, securityContext1);
            // Returns success straight after queuing; the result of SendToQueue is not used.
            return new CommandResponse();
        }
    }
}
