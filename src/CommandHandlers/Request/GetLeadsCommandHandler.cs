/*
 * Fetches a page of leads with its total count, then shapes each lead for the calling user before
 * it is returned. The security context decides whether each lead is marked shareable. The
 * permission lists that drove that decision are then removed, and the blacklist entries are
 * narrowed to the caller's organization.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Services;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Request
{
    public class GetLeadsCommandHandler : ICommandHandler<GetLeadsCommand, GetLeadsResponse>
    {
        private readonly ILogger<GetLeadsCommandHandler> _logger;
        private readonly IRequestRepository _requestRepository;
        private readonly ISecurityContextProvider _securityContextProvider;

        public GetLeadsCommandHandler(
            ILogger<GetLeadsCommandHandler> logger, 
            IRequestRepository requestRepository, 
            ISecurityContextProvider securityContextProvider)
        {
            _logger = logger;
            _requestRepository = requestRepository;
            _securityContextProvider = securityContextProvider;
        }
        public GetLeadsResponse Handle(GetLeadsCommand command)
        {
            return HandleAsync(command).Result;
        }

        public async Task<GetLeadsResponse> HandleAsync(GetLeadsCommand command)
        {
            _logger.LogInformation("{DeclaringTypeFullName} - {CurrentMethodName} - Time {DateTimeNow} -For Command - {Command}",
                MethodBase.GetCurrentMethod()?.DeclaringType?.FullName, MethodBase.GetCurrentMethod()?.Name, 
                DateTime.Now, JsonConvert.SerializeObject(command));

            var securityContext = _securityContextProvider.GetSecurityContext();
            
            // The repository returns the leads together with the total count, which the response
            // passes through untouched.
            var (leadResponses, totalCount) = await _requestRepository.GetLeads(command);

            foreach (var leadResponse in leadResponses)
            {
                // Shareable when the user id is listed, or when a matching admin or user role
                // exists on both sides. Example: with organization "o1", a lead listing "user_o1"
                // and a caller holding "user_o1" gives true. A caller holding only "admin_o1"
                // against a lead listing only "user_o1" gives false.
                leadResponse.IsShareAble = leadResponse.IdsAllowedToUpdate.Contains(securityContext.UserId) ||
                    (leadResponse.RolesAllowedToUpdate.Contains("admin_" + securityContext.OrganizationId) &&
                     securityContext.Roles.Contains("admin_" + securityContext.OrganizationId)) ||
                    (leadResponse.RolesAllowedToUpdate.Contains("user_" + securityContext.OrganizationId)
                     && securityContext.Roles.Contains("user_" + securityContext.OrganizationId));

                // Must run after IsShareAble is computed, because that check reads these lists.
                // Nulling them keeps the raw permission data out of the returned leads.
                leadResponse.RolesAllowedToUpdate = null;
                leadResponse.IdsAllowedToUpdate = null;
                // Keeps only entries equal to the caller's organization id. The list therefore
                // ends up empty, or holding that id only.
                leadResponse.BlacklistedBy.RemoveAll(s => s != securityContext.OrganizationId);
            }
            
            return new GetLeadsResponse {Leads = leadResponses ,TotalCount = totalCount};
        }
    }
}
