/*
 * Deletes a user group and removes its id from persons, but only when the delete is acknowledged.
 * The same acknowledgment flag also picks the returned status.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace Arc.Lead.Service.CommandHandlers.UAM
{
    public class DeleteUserGroupCommandHandler : ICommandHandler<DeleteUserGroupCommand, CommandResponse>
    {
        private readonly ILogger<DeleteUserGroupCommandHandler> _logger;
        private readonly IUAMRepository _repo;

        public DeleteUserGroupCommandHandler(ILogger<DeleteUserGroupCommandHandler> logger,
        IUAMRepository repo)
        {
            _logger = logger;
            _repo = repo;
        }

        public async Task<CommandResponse> HandleAsync(DeleteUserGroupCommand command)
        {
            _logger.LogInformation("{DeclaringTypeFullName} - {Name} - Time {DateTimeNow} -For Command - {Command}",
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name,
                    DateTime.Now,
                    JsonConvert.SerializeObject(command));

            var result = await _repo.DeleteUserGroup(command.ItemId);

            // When the delete is not acknowledged, person cleanup is skipped, so memberships are
            // left alone for a group that may still exist.
            if (result.IsAcknowledged)
            {
                await _repo.RemoveUserGroupIdsFromPersons(command.ItemId);
            }

            _logger.LogInformation("Delete Status - {IsAcknowledged}", result.IsAcknowledged);

            // Returns 200 OK when acknowledged and 304 NotModified otherwise. Exceptions from
            // either repository call are not caught here and propagate to the caller.
            return new CommandResponse()
            {
                HttpStatusCode = result.IsAcknowledged ? HttpStatusCode.OK : HttpStatusCode.NotModified
            };
        }

    }
}
