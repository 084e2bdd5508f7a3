/*
 * Creates a user group owned by the calling user and links persons to it. HandleAsync logs the
 * command and reads the caller's security context. It then builds a UserGroup with a fresh GUID
 * id, audit fields, tenant and organization, and per-user access lists that hold only the caller.
 * It applies the command's revoke and share lists, stores the group, and then adds the group id to
 * persons. The two repository calls are awaited in order, and only the new id is returned.
 */
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Arc.Lead.Service.CommandHandlers.UAM
{
    public class CreateUserGroupCommandHandler : ICommandHandler<CreateUserGroupCommand, CreateUserGroupResponse>
    {
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly ILogger<CreateUserGroupCommandHandler> _logger;
        private readonly IUAMRepository _repo;

        public CreateUserGroupCommandHandler(ISecurityContextProvider securityContextProvider,
        ILogger<CreateUserGroupCommandHandler> logger,
        IUAMRepository repo)
        {
            _securityContextProvider = securityContextProvider;
            _logger = logger;
            _repo = repo;
        }

        public async Task<CreateUserGroupResponse> HandleAsync(CreateUserGroupCommand command)
        {
            _logger.LogInformation("{DeclaringTypeFullName} - {Name} - Time {DateTimeNow} -For Command - {Command}",
                MethodBase.GetCurrentMethod().DeclaringType.FullName,
                MethodBase.GetCurrentMethod().Name,
                DateTime.Now,
                JsonConvert.SerializeObject(command));
            
            SecurityContext security = _securityContextProvider.GetSecurityContext();
            
            // Both audit dates use UTC, while the log line above uses local time. The four
            // per-user access arrays start with just the caller, and the four role arrays start
            // empty, so HandleShareOfGroup begins from a creator-only state.
            var userGroup = new UserGroup
            {
                ItemId = Guid.NewGuid().ToString(),
                Name = command.Name,
                CreateDate =DateTime.UtcNow,
                CreatedBy = security.UserId,
                LastUpdateDate =DateTime.UtcNow,
                LastUpdatedBy = security.UserId,
                OrganizationId = security.OrganizationId,
                TenantId = security.TenantId,
                IdsAllowedToRead = new []{security.UserId},
                IdsAllowedToUpdate = new []{security.UserId},
                IdsAllowedToDelete = new []{security.UserId},
                IdsAllowedToWrite = new []{security.UserId},
                RolesAllowedToRead = Array.Empty<string>(),
                RolesAllowedToUpdate = Array.Empty<string>(),
                RolesAllowedToDelete = Array.Empty<string>(),
                RolesAllowedToWrite = Array.Empty<string>(),
            };
            // This runs after the initializer so it changes the creator-only lists built above,
            // rather than lists that get overwritten later.
            userGroup.HandleShareOfGroup(command.RevokeAccessFromUsers, command.ShareAcessToUsers);

            await _repo.AddUserGroup(userGroup);

            // The whole command is passed along with the generated id. Because this runs after
            // AddUserGroup, an exception here leaves the group stored without its persons linked.
            await _repo.AddUserGroupIdsToPersons(command, userGroup.ItemId);

            return new CreateUserGroupResponse()
            {
                ItemId = userGroup.ItemId
            };
        }

    }
}
