/*
 * Updates a user group's name, last-update audit fields and sharing, then adds and removes person
 * memberships. HandleAsync loads the stored group, changes it in memory, saves it, and then calls
 * UpdateUserGroupIdsOfPersons. That call's true or false result, together with the save
 * acknowledgment, chooses the status code. Adding members reuses the repository's create path by
 * wrapping the emails to add in a CreateUserGroupCommand.
 */
using Microsoft.Extensions.Logging;
using MongoDB.Driver;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Arc.Lead.Service.CommandHandlers.UAM
{
    public class UpdateUserGroupCommandHandler : ICommandHandler<UpdateUserGroupCommand, CommandResponse>
    {
        private readonly ILogger<UpdateUserGroupCommandHandler> _logger;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly IUAMRepository _repo;

        public UpdateUserGroupCommandHandler(ILogger<UpdateUserGroupCommandHandler> logger,
        ISecurityContextProvider securityContextProvider,
        IUAMRepository repo)
        {
            _logger = logger;
            _securityContextProvider = securityContextProvider;
            _repo = repo;
        }

        public async Task<CommandResponse> HandleAsync(UpdateUserGroupCommand command)
        {
            _logger.LogInformation("{DeclaringTypeFullName} - {Name} - Time {DateTimeNow} -For Command - {Command}",
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name,
                    DateTime.Now,
                    JsonConvert.SerializeObject(command));

            var security = _securityContextProvider.GetSecurityContext();

            // The loaded group is used without a null check, so the command must name an existing
            // group.
            var userGroup = await _repo.GetUserGroup(command.ItemId);

            userGroup.Name = command.Name;
            // CreateDate and CreatedBy keep their stored values; only the last-update fields
            // change.
            userGroup.LastUpdateDate =DateTime.UtcNow;
            userGroup.LastUpdatedBy = security.UserId;
            userGroup.HandleShareOfGroup(command.RevokeAccessFromUsers, command.ShareAcessToUsers);

            var result = await _repo.UpdateUserGroup(userGroup);

            // A failed membership update returns an error status even when the group update was
            // acknowledged.
            var membersUpdated = await UpdateUserGroupIdsOfPersons(command);

            _logger.LogInformation("Update Status - {IsAcknowledged}", result.IsAcknowledged);

            // Membership changes run even when the save is not acknowledged. When they succeed,
            // the status is OK for an acknowledged save and NotModified otherwise.
            return new CommandResponse()
            {
                HttpStatusCode = !membersUpdated ? HttpStatusCode.InternalServerError
                    : result.IsAcknowledged ? HttpStatusCode.OK : HttpStatusCode.NotModified
            };
        }

        /// <summary>
        /// Catches any exception from either repository call, logs it and returns false. If the add
        /// succeeds and the removal throws, the added links stay in place.
        /// </summary>
        public async Task<bool> UpdateUserGroupIdsOfPersons(UpdateUserGroupCommand command)
        {
            try
            {
                // Only IsCheckClicked and Emails are set on this wrapper command, and every other
                // field keeps its default.
                await _repo.AddUserGroupIdsToPersons(new CreateUserGroupCommand
                {
                    IsCheckClicked = true,
                    Emails = command.EmailsToAdd
                }, command.ItemId);

                // Removal runs after the add, so it is never attempted when the add throws.
                await _repo.RemoveUserGroupIdsFromPersons(command.ItemId, command.EmailsToRemove);
                
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("Exception during updating user group -- Exception -- {Exception}", ex);
                return false;
            }
        }

    }
}
