/*
 * Queues a user deactivation on behalf of an organization. It builds a substitute security context
 * and sends a DeactivateUserCommand to the Signature.Business.Notification queue. The context
 * copies only TenantId and UserId from the caller's current context, grants the companyadmin role,
 * and takes its organization from the command; every other field is a fixed literal. The queue
 * call's result is neither awaited nor checked, so an empty CommandResponse comes back whether or
 * not delivery succeeds.
 */
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.UAM
{
    public class DeactivateUserWithOrgIdCommandHandler : ICommandHandler<DeactivateUserWithOrgIdCommand, CommandResponse>
    {
        private readonly ILogger<DeactivateUserWithOrgIdCommandHandler> _logger;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly IServiceClient _serviceClient;

        public DeactivateUserWithOrgIdCommandHandler(ILogger<DeactivateUserWithOrgIdCommandHandler> logger, ISecurityContextProvider securityContextProvider, IServiceClient serviceClient)
        {
            _logger = logger;
            _securityContextProvider = securityContextProvider;
            _serviceClient = serviceClient;
        }

        public CommandResponse Handle(DeactivateUserWithOrgIdCommand command)
        {
            // Blocks on the async path; an exception thrown inside HandleAsync surfaces here
            // wrapped in an AggregateException.
            return HandleAsync(command).Result;
        }

        public async Task<CommandResponse> HandleAsync(DeactivateUserWithOrgIdCommand command)
        {
            _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType!.FullName} - {MethodBase.GetCurrentMethod()!.Name} - Time {DateTime.Now} -For Command - {Newtonsoft.Json.JsonConvert.SerializeObject(command)}");
            var contextInfo = _securityContextProvider.GetSecurityContext();
            // The command's OrganizationId goes in as the last argument, so the queued command
            // carries that organization instead of any organization from the caller's context.
            var securityContext = new SecurityContext("no-name", new[] { "companyadmin" }, contextInfo.TenantId, string.Empty, true, true, "no-name", contextInfo.UserId, "about:blank",
            "no-name", "332F7161-674A-4096-A79B-3A6F84CE957F", "about@something.com", "en-US", "no-number", "123701af-7937-4234-91d1-6fba84027566", new Uri("abut:blank"), "v0", false, string.Empty, false,
            DateTime.MinValue, "en-US", string.Empty, command.OrganizationId);

            // The command's ItemId names the user to deactivate, and the tag marks the request as
            // coming from this superadmin deactivation path.
            _serviceClient.SendToQueue<CommandResponse>("Signature.Business.Notification", new Commands.UAM.DeactivateUserCommand()
            {
                UserId = command.ItemId,
                Tags = new[] { "Is-From-Superadmin-Deactivation" }
            }, securityContext);

            return new CommandResponse();
        }
    }
}
