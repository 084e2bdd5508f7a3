/*
 * Makes sure the signed-in user belongs to the organization in the current security context when
 * that organization holds marketplace subscriptions. With no subscriptions it returns an empty
 * organization id and does nothing else. Otherwise it looks up the user's organizations. If the
 * current one is missing, it links the user with the "companyuser" value and sets roles built from
 * the distinct subscribed plan names. It then submits a GenerateUserRoleMapCommand and returns the
 * organization id.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;
using Dalsalix.Blocks.Business.Signature.Services.DTO;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System.Reflection;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class GetIgb2bSpecificCommandHandler : ICommandHandler<GetIgb2bSpecificCommand, GetIgb2bSpecificResponse>
    {
        private readonly IArcBusinessRepository _arcBusinessRepository;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly ILogger<GetIgb2bSpecificCommandHandler> _logger;
        private readonly IServiceClient _serviceClient;
        /// <summary>
        /// Dispatches the follow-up role-map command through SubmitAsync at the end of HandleAsync.
        /// </summary>
        private readonly CommandHandler _commandHandler;

        public GetIgb2bSpecificCommandHandler(IServiceClient serviceClient,
                                IArcBusinessRepository arcBusinessRepository,
                                ISecurityContextProvider securityContextProvider,
                                ILogger<GetIgb2bSpecificCommandHandler> logger,
                                CommandHandler commandHandler)
        {
            _arcBusinessRepository = arcBusinessRepository;
            _securityContextProvider = securityContextProvider;
            _logger = logger;
            _serviceClient = serviceClient;
            _commandHandler = commandHandler;
        }

        public GetIgb2bSpecificResponse Handle(GetIgb2bSpecificCommand command)
        {
            throw new NotSupportedException();
        }

        public async Task<GetIgb2bSpecificResponse> HandleAsync(GetIgb2bSpecificCommand command)
        {
            // check organaization has any subcription
            var currentOrganizationOfIgb2b = _securityContextProvider.GetSecurityContext().OrganizationId;

            // The organization comes from the security context, not the command, so the check
            // applies to whichever organization the caller is acting in.
            List<RalnovoMarketplaceAction> hasSubscriptions = await _arcBusinessRepository.GetRalnovoMarketplacesSubscriptionByOrgId(currentOrganizationOfIgb2b);

            // A null list and an empty list are both treated as no subscription. The response then
            // carries an empty string, and no membership, role or role-map work is done.
            if (hasSubscriptions == null || hasSubscriptions.Count == 0)
            {
                return new GetIgb2bSpecificResponse
                {
                    OrganizationId = string.Empty
                };
            }

            // check user is in this organization or not, if not then add the user and update user roles
            var getOrgs = await _arcBusinessRepository.GetListofOrganizations(command.UserId);
            _logger.LogInformation($"IGB2B Checker - {MethodBase.GetCurrentMethod()!.DeclaringType!.FullName} - {MethodBase.GetCurrentMethod()!.Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(getOrgs)}");

            // A null organization list is treated like a list without the current organization, so
            // the user is added in both cases. When the user is already a member, membership and
            // roles are left untouched.
            if (getOrgs == null || !getOrgs.Any(x => x.OrganizationId == currentOrganizationOfIgb2b))
            {
                _logger.LogInformation($"IGB2B Checker IF  - {MethodBase.GetCurrentMethod()!.DeclaringType!.FullName} - {MethodBase.GetCurrentMethod()!.Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(getOrgs)}");

                // Distinct keeps each plan name once. For example, subscriptions on plans A, A and
                // B pass [A, B] to the role builder along with the organization id.
                var  roles = Contacts.Constants.GetIgb2bUserRoles(currentOrganizationOfIgb2b, hasSubscriptions.Select(x => x.PlanName).Distinct().ToList());
                // The person is placed in the organization before the roles are updated.
                // Membership is keyed by UserName here, while the role update uses UserId.
                await _arcBusinessRepository.PutOrganizationInPerson(command.UserName, currentOrganizationOfIgb2b, "companyuser");
                await _arcBusinessRepository.UpdateUserRoles(command.UserId, roles);
            }

            // call dratatia user role to if dratatia 
            _logger.LogInformation("IGB2B Checker -- call send to dratatia");
            // Runs on every path that gets this far, whether or not the user was just added. Email
            // is the command's UserName, while the organization, user id and email of the modifier
            // are read again from the security context. The bool result is not inspected.
            await _commandHandler.SubmitAsync<GenerateUserRoleMapCommand, bool>(new GenerateUserRoleMapCommand()
            {
                Email = command.UserName,
                FromClassName = "GetIgb2bSpecificCommandHandler",
                SendDateTime = DateTime.Now,
                ServiceName = "SignatureBusiness",
                OrganizationId = _securityContextProvider.GetSecurityContext().OrganizationId,
                ModifiedById = _securityContextProvider.GetSecurityContext().UserId,
                ModifiedByEmail = _securityContextProvider.GetSecurityContext().Email,
            });

            return new GetIgb2bSpecificResponse()
            {
                OrganizationId = currentOrganizationOfIgb2b
            };
        }
    }
}
