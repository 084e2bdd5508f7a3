/*
 * Loads a user group by id and assembles its details for display. The group's members and their
 * count come from the UAM repository, driven by the full command. The users the group is shared
 * with are looked up in the business repository by the ids in the group's read list. If no group
 * exists, the response carries only ExternalError and neither lookup runs.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Arc.Lead.Service.CommandHandlers.UAM
{
    public class GetUserGroupDetailsCommandHandler : ICommandHandler<GetUserGroupDetailsCommand, GetUserGroupDetailsResponse>
    {
        private readonly ILogger<GetUserGroupDetailsCommandHandler> _logger;
        private readonly IUAMRepository _repo;
        private readonly IArcBusinessRepository _businessRepository;

        public GetUserGroupDetailsCommandHandler(ILogger<GetUserGroupDetailsCommandHandler> logger,
        IUAMRepository repo,
        IArcBusinessRepository businessRepository)
        {
            _logger = logger;
            _repo = repo;
            _businessRepository = businessRepository;
        }

        public async Task<GetUserGroupDetailsResponse> HandleAsync(GetUserGroupDetailsCommand command)
        {
            _logger.LogInformation("{DeclaringTypeFullName} - {Name} - Time {DateTimeNow} -For Command - {Command}",
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name,
                    DateTime.Now,
                    JsonConvert.SerializeObject(command));

            var group = await _repo.GetUserGroup(command.ItemId);

            // An unknown id is reported through ExternalError rather than an exception, and all
            // other response fields keep their defaults.
            if (group == null)
            {
                _logger.LogInformation("No User Group found with ID - {ItemId}", command.ItemId);
                return new GetUserGroupDetailsResponse()
                {
                    ExternalError = "No User Group found with ID - " + command.ItemId
                };
            }

            // The whole command is handed to the repository, so any paging or filtering for the
            // member list comes from the command's own fields. The count becomes TotalCount.
            var (users, count) = await _repo.GetUsersByGroupId(command);
            // A null read list becomes an empty list, so the lookup still runs with no ids. For
            // groups made by the create handler, this list starts with the creator's id.
            var sharedToUsers = await _businessRepository.GetUsersByIds(group.IdsAllowedToRead?.ToList() ?? new());

            // SharedToRoles is null when the group has no role list. SharedToUsers is a lazy
            // projection to id and email pairs, and it is null when the lookup returns null.
            var response = new GetUserGroupDetailsResponse()
            {
                ItemId = group.ItemId,
                Name = group.Name,
                Users = users,
                SharedToRoles = group.RolesAllowedToRead?.ToList(),
                SharedToUsers = sharedToUsers?.Select(x => new SharedToUserResponse(x.ItemId, x.Email)),
                TotalCount = count
            };

            return response;
        }


    }
}
