/*
 * Returns one page of user groups. Every group is fetched from the repository and paging happens
 * in memory, while TotalCount is the count the repository returns, not the page size.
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
    public class GetUserGroupsCommandHandler : ICommandHandler<GetUserGroupsCommand, GetUserGroupsResponse>
    {
        private readonly ILogger<GetUserGroupsCommandHandler> _logger;
        private readonly IUAMRepository _repo;

        public GetUserGroupsCommandHandler(ILogger<GetUserGroupsCommandHandler> logger,
        IUAMRepository repo)
        {
            _logger = logger;
            _repo = repo;
        }

        public async Task<GetUserGroupsResponse> HandleAsync(GetUserGroupsCommand command)
        {
            _logger.LogInformation("{DeclaringTypeFullName} - {Name} - Time {DateTimeNow} -For Command - {Command}",
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name,
                    DateTime.Now,
                    JsonConvert.SerializeObject(command));

            (var userGroups, long count) = await _repo.GetUserGroups();

            // PageNumber is zero-based. For example, BatchSize 10 with PageNumber 2 skips 20
            // groups and takes groups 21 to 30. A page past the end, or a BatchSize of 0, yields
            // an empty list.
            return new GetUserGroupsResponse()
            {
                Groups = userGroups.Skip(command.BatchSize*command.PageNumber).Take(command.BatchSize).ToList(),
                TotalCount = count
            };
        }

    }
}
