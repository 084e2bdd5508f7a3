/*
 * Grants the organization's task role to a batch of board members who already hold its user role.
 * HandleAsync rejects an empty member list and builds both role names from the caller's
 * organization id. For each qualifying user it then updates the roles on the user record, then on
 * the person record, then the tags of the task role map, in that order. The first failed update
 * stops the loop and returns an error, so users handled earlier in the loop keep their changes.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.TaskBoard;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.TaskBoard
{
    public class EnableTaskFeatureCommandHandler : ICommandHandler<EnableTaskFeatureCommand, EnableTaskFeatureCommandResponse>
    {
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly ILogger<EnableTaskFeatureCommandHandler> _logger;
        private readonly ITaskBoardRepository _repository;
        public EnableTaskFeatureCommandHandler(
            ILogger<EnableTaskFeatureCommandHandler> logger,
            ITaskBoardRepository repository,
            ISecurityContextProvider securityContextProvider)
        {
            _logger = logger;
            _repository = repository;
            _securityContextProvider = securityContextProvider;
        }

        /// <summary>
        /// Blocks on HandleAsync so the synchronous interface method returns the same response the
        /// async path builds.
        /// </summary>
        public EnableTaskFeatureCommandResponse Handle(EnableTaskFeatureCommand command)
        {
            return HandleAsync(command).GetAwaiter().GetResult();
        }

        public async Task<EnableTaskFeatureCommandResponse> HandleAsync(EnableTaskFeatureCommand command)
        {
            _logger.LogInformation(MethodBase.GetCurrentMethod().DeclaringType.FullName + " - " + MethodBase.GetCurrentMethod().Name + " " +
        $"- Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");

            // Null and zero-length arrays are both rejected before any repository call is made.
            if (command.BoradMembers == null || command.BoradMembers.Length == 0)
            {
                return ErrorResponse("Board Members cannot be null or empty");
            }

            var orgId = _securityContextProvider.GetSecurityContext().OrganizationId;
            var members = (await _repository.GetUsersRoles(command.BoradMembers)).ToList();
            // With organization id "org1", role becomes "task_org1" and userRole becomes
            // "user_org1".
            var role = "task_" + orgId;
            var userRole = "user_" + orgId;

            for (int i = 0; i < members.Count; i++)
            {
                var user = members[i];
                var roles = user.Roles.ToList();
                // Members without the organization's user role are skipped silently and do not
                // make the response fail.
                if (roles.Contains(userRole))
                {
                    // Union drops duplicates, so a user who already has the task role keeps a
                    // single copy and the updates still run.
                    var userRoles = roles.Union(new[] { role }).ToArray();
                    if (!await _repository.UpdateUserRoleForTask(user.ItemId, userRoles))
                        return ErrorResponse("User Role cannot updated");

                    if (!await _repository.UpdatePersonRoleForTask(user.ItemId, userRoles))
                        return ErrorResponse("Person Role cannot updated");

                    // The map is found by task role and user id; its tags get the organization id
                    // added, again without duplicates.
                    var roleMap = await _repository.GetUserRoleMapForTask(role, user.ItemId);
                    var tags = roleMap.Tags.Union(new[] { orgId }).ToArray();

                    if (!await _repository.UpdateUserRoleMapForTask(roleMap.ItemId, tags))
                        return ErrorResponse("UserRoleMap cannot updated");
                }
            }

            return new EnableTaskFeatureCommandResponse { Success = true };
        }

        /// <summary>
        /// Every failure path goes through here, giving Success false and a single error message.
        /// </summary>
        private EnableTaskFeatureCommandResponse ErrorResponse(string message)
        {
            return new EnableTaskFeatureCommandResponse
            {
                Success = false,
                Errors = new[] { message }
            };
        }
    }
}
