/*
 * Returns an organization's users for a super-admin view, using the command's IsActive flag to
 * pick which store is read. Both branches call the same generic repository method, which returns a
 * tuple of the projected users and a total count, and copy that tuple into the response. A null
 * command gets an empty response instead of a query.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using Dalsalix.Blocks.Business.Signature.Services.DTO;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.UAM
{
    public class GetUsersForSuperByOrgIdCommandHandler : ICommandHandler<GetUsersForSuperByOrgIdCommand, GetUsersForSuperByOrgIdResponse>
    {
        private readonly ILogger<GetUsersForSuperByOrgIdCommandHandler> _logger;
        private readonly IRequestRepository _requestRepository;

        public GetUsersForSuperByOrgIdCommandHandler(ILogger<GetUsersForSuperByOrgIdCommandHandler> logger,
            IRequestRepository requestRepository)
        {
            _logger = logger;
            _requestRepository = requestRepository;
        }

        public GetUsersForSuperByOrgIdResponse Handle(GetUsersForSuperByOrgIdCommand command)
        {
            return HandleAsync(command).Result;
        }

        public async Task<GetUsersForSuperByOrgIdResponse> HandleAsync(GetUsersForSuperByOrgIdCommand command)
        {
            _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
            // A null command yields a response with default TotalCount and Users instead of
            // throwing; the log line above still runs, since JsonConvert serializes null as the
            // text "null".
            if (command == null)
                return new GetUsersForSuperByOrgIdResponse();

            if (command.IsActive)
            {
                // The two branches differ only in the first type argument: User here and
                // ArcDeactivatedUser below, both projected to ArcUserForSuperAdmin.
                var (users, totalCount) = await _requestRepository.GetArcUsersForSuperByOrgId<User, ArcUserForSuperAdmin>(command);
                return new GetUsersForSuperByOrgIdResponse
                {
                    TotalCount = totalCount,
                    Users = users,
                };
            }

            // Reached whenever IsActive is false, so the deactivated store is the default for any
            // command that does not set the flag.
            var (users1, totalCount1) = await _requestRepository.GetArcUsersForSuperByOrgId<ArcDeactivatedUser, ArcUserForSuperAdmin>(command);
            return new GetUsersForSuperByOrgIdResponse
            {
                TotalCount = totalCount1,
                Users = users1,
            };
        }
    }
}
