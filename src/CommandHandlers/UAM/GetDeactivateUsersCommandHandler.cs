/*
 * Lists archived deactivated users for the request described by the command and returns them with
 * a total count. The repository supplies the raw records, and each one is reshaped into a flat
 * list item whose name fields are lifted out of its AdditionalInfo. The count comes from a second
 * repository call that takes the same command. The synchronous Handle only blocks on HandleAsync,
 * so both entry points produce the same result.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using ArcUserList = Dalsalix.Blocks.Business.Signature.Services.DTO.ArcDeactivatedUserList;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.UAM
{
    public class GetDeactivateUsersCommandHandler : ICommandHandler<GetDeactivateUsersCommand, GetDeactivateUsersResponse>
    {
        private readonly ILogger<GetDeactivateUsersCommandHandler> _logger;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly IRequestRepository _requestRepository;
        private readonly IServiceClient _serviceClient;

        public GetDeactivateUsersCommandHandler(ILogger<GetDeactivateUsersCommandHandler> logger,
            ISecurityContextProvider securityContextProvider,
            IRequestRepository requestRepository,
            IServiceClient serviceClient)
        {
            _logger = logger;
            _securityContextProvider = securityContextProvider;
            _requestRepository = requestRepository;
            _serviceClient = serviceClient;
        }
        public GetDeactivateUsersResponse Handle(GetDeactivateUsersCommand command)
        {
            // Blocks the calling thread until the async work finishes, so an exception thrown
            // inside HandleAsync reaches the caller wrapped in an AggregateException.
            return HandleAsync(command).Result;
        }

        public async Task<GetDeactivateUsersResponse> HandleAsync(GetDeactivateUsersCommand command)
        {
            // The whole command is serialized to JSON for the log, so every field it carries ends
            // up in the log output.
            _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
            var deactivedUsers = await _requestRepository.GetArcDeactivatedUsers(command);
            var formatedUsers = new List<ArcUserList>();
            // Each record must have a non-null AdditionalInfo, or building the item throws a
            // NullReferenceException; an empty result from the repository yields an empty Users
            // list.
            foreach (var user in deactivedUsers)
            {
                var userList = new ArcUserList
                {
                    ItemId = user.ItemId,
                    UserId = user.UserId,
                    Roles = user.Roles,
                    DisplayName = user.AdditionalInfo.DisplayName,
                    Email = user.Email,
                    LastName = user.AdditionalInfo.LastName,
                    FirstName = user.AdditionalInfo.FirstName
                };
                formatedUsers.Add(userList);
            }
            // TotalCount is a separate query rather than formatedUsers.Count, so it reports
            // whatever the repository counts for this command, not how many items were returned in
            // Users.
            var totalUsers = await _requestRepository.GetArcDeactivatedUsersCount(command);
            var response = new GetDeactivateUsersResponse
            {
                TotalCount = totalUsers,
                Users = formatedUsers
            };

            return response;
        }
    }
}
