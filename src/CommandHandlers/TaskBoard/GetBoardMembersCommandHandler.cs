/*
 * Collects the distinct members of one or more task boards and returns their profile details.
 * HandleAsync loads the board configs by id and merges every config's Members into one
 * duplicate-free list of user ids. It then fetches the persons whose CreatedBy matches those ids
 * and maps each one to a TaskMember.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.TaskBoard;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcTask;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.TaskBoard
{
    public class GetBoardMembersCommandHandler : ICommandHandler<GetBoardMembersCommand, GetBoardMembersResponse>
    {
        private readonly ILogger<GetBoardMembersCommandHandler> _logger;
        private readonly ITaskBoardRepository _repository;
        public GetBoardMembersCommandHandler(
            ILogger<GetBoardMembersCommandHandler> logger,
            ITaskBoardRepository repository)
        {
            _logger = logger;
            _repository = repository;
        }

        public GetBoardMembersResponse Handle(GetBoardMembersCommand command)
        {
            return HandleAsync(command).GetAwaiter().GetResult();
        }

        public async Task<GetBoardMembersResponse> HandleAsync(GetBoardMembersCommand command)
        {
            _logger.LogInformation(MethodBase.GetCurrentMethod().DeclaringType.FullName + " - " + MethodBase.GetCurrentMethod().Name + " " +
        $"- Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");

            var configs = await _repository.GetTaskConfigsByIds(command.BoardIds);
            // Only a null lookup result is an error; an empty collection gives a successful
            // response with no members.
            if (configs == null)
                return new GetBoardMembersResponse { Success = false, Errors = new[] { "Config not found or your are not allowed to get members" } };

            var userIds = new List<string>();
            foreach (var config in configs)
            {
                // Union keeps first-seen order and drops repeats: boards with [u1,u2] and [u2,u3]
                // give [u1,u2,u3].
                userIds = userIds.Union(config.Members).ToList();
            }

            // Persons are looked up by CreatedBy, and that same value becomes each TaskMember's
            // UserId below.
            var members = (await _repository.GetPersonsByCreatedBy(userIds.ToArray())).ToList();
            // Select is lazy, so TaskMembers is a query over the materialized list, and the
            // mapping runs when the response is enumerated.
            var taskMembers = members.Select(x => new TaskMember
            {
                Email = x.Email,
                FirstName = x.FirstName,
                LastName = x.LastName,
                ProfileImage = x.ProfileImage,
                UserId = x.CreatedBy
            });

            return new GetBoardMembersResponse { Success = true, TaskMembers = taskMembers };
        }
    }
}
