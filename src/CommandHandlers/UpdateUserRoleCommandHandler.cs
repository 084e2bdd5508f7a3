/*
 * Switches a user between admin and regular-user roles within the caller's organization. After
 * validation it loads the user's current roles and builds a new list. The admin path strips every
 * role containing the org id, then adds companyadmin, admin_<org> and one <role>_<org> per
 * licensed feature. The user path strips five specific org-scoped roles, then adds companyuser and
 * user_<org>. The list is written to the user store first, then copied onto the person record
 * along with the organization entry's Role, and a role-map regeneration is queued. A failed
 * user-store update returns a failure before the person record is touched.
 */
using Arc.Licensing.Management.Contracts;
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class UpdateUserRoleCommandHandler : ICommandHandler<UpdateUserRoleCommand, CommandResponse>
    {
        private readonly ILogger<UpdateUserRoleCommandHandler> _logger;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly IRequestRepository _requestRepository;
        private readonly UpdateUserRoleValidator _validator;
        private readonly IServiceClient _serviceClient;

        public UpdateUserRoleCommandHandler(ILogger<UpdateUserRoleCommandHandler> logger,
            ISecurityContextProvider securityContextProvider,
            IRequestRepository requestRepository,
            UpdateUserRoleValidator validator,
            IServiceClient serviceClient)
        {
            _logger = logger;
            _securityContextProvider = securityContextProvider;
            _requestRepository = requestRepository;
            _validator = validator;
            _serviceClient = serviceClient;
        }
        public CommandResponse Handle(UpdateUserRoleCommand command)
        {
            return HandleAsync(command).Result;
        }

        public async Task<CommandResponse> HandleAsync(UpdateUserRoleCommand command)
        {
            _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
            var validationResult = await _validator.ValidateAsync(command);
            if (!validationResult.IsValid)
                return new CommandResponse(validationResult);

            var orgId = _securityContextProvider.GetSecurityContext().OrganizationId;
            // A null role list from the repository becomes empty, so the new roles are then only
            // the ones added for the chosen path.
            var roles = await _requestRepository.GetUserRoles(command.UserId) ?? new List<string>();
            var userRoles = await GetUserRoles(command.IsAdmin, roles, orgId);

            // The user store is updated before the person record, so a false result here leaves
            // the person record unchanged.
            if(!await UpdateUserRoles(command, userRoles))
                return new CommandResponse(new ValidationResult(new[] { new ValidationFailure("UserUpdate", $"User roles update failed") }));

            // The boolean from UpdatePersonRoles is discarded, so success is returned once the
            // user-store update has succeeded.
            await UpdatePersonRoles(command, userRoles, orgId);

            return new CommandResponse();
        }

        private async Task<bool> UpdateUserRoles(UpdateUserRoleCommand command, List<string> userRoles)
        {
            return await _requestRepository.UpdateUserRoles(command.UserId, userRoles);
        }

        private async Task<bool> UpdatePersonRoles(UpdateUserRoleCommand command, List<string> userRoles, string orgId)
        {
            // A missing person makes the next line throw a NullReferenceException.
            var person = await _requestRepository.GetPersonByUserId(command.UserId);
            person.Roles = userRoles.ToArray();
            foreach (var organization in person.OrganizationList)
            {
                // Only organization entries whose OrganizationId equals the caller's org have
                // their Role changed; entries for other organizations keep theirs.
                if (organization.OrganizationId == orgId)
                {
                    organization.Role = command.IsAdmin ? "companyadmin" : "companyuser";
                }
            }
            var response = await _requestRepository.UpdatePersonOrganizationListWithRoles(person);
            // The role-map message is queued after the save whatever the save returned.
            SendToDratatia(person.Email);
            return response;
        }
        private void SendToDratatia(string email)
        {
            // Every modifier field comes from the caller's security context, which is fetched
            // again for each field.
            _serviceClient.SendToQueue<bool>("SignatureBusinessQueue", new GenerateUserRoleMapCommand
            {
                Email = email,
                FromClassName = "UpdateUserRoleCommandHandler",
                SendDateTime = DateTime.Now,
                ServiceName = "SignatureBusiness",
                OrganizationId = _securityContextProvider.GetSecurityContext().OrganizationId,
                ModifiedById = _securityContextProvider.GetSecurityContext().UserId,
                ModifiedByEmail = _securityContextProvider.GetSecurityContext().Email,
            }
            );
        }

        private async Task<List<string>> GetUserRoles(bool isAdmin, List<string> roles, string orgId)
        {
            var userRoles = new List<string>();
            if (isAdmin)
            {
                userRoles = await GetAdminUserRoles(roles, orgId);
            }
            else
            {
                userRoles = GetUserUserRoles(roles, orgId);
            }
            return userRoles;
        }

        private async Task<List<string>> GetAdminUserRoles(List<string> roles, string orgId)
        {
            // This is a substring match, not a suffix match: with orgId "42", the roles "user_42"
            // and "report_42" are dropped and "user_7" is kept.
            var userRoles = roles.Where(x => !x.Contains(orgId)).ToList();

            var arcFeatures = await _requestRepository.GetArcFeatures();
            // ToDictionary throws if two features share a FeatureId.
            var features = arcFeatures.ToDictionary(x => x.FeatureId, x => x.RoleName);

            // Every licensing returned is turned into a role below, with no filtering in this
            // method.
            var assignFeatures = (await _requestRepository.GetLicensedArcFeatureLicensings()).ToList();
            var userRole = new List<string>
            {
                "companyadmin",
                "admin_" + orgId,
            };

            foreach (var item in assignFeatures)
            {
                // The lookup throws KeyNotFoundException if a licensed FeatureId has no matching
                // feature; a RoleName of "reports" with orgId "42" adds "reports_42".
                userRole.Add(features[item.FeatureId] + "_" + orgId);
            }
            // Union keeps the surviving roles first and drops duplicates among the added ones.
            return userRoles.Union(userRole).ToList();
        }

        private List<string> GetUserUserRoles(List<string> roles, string orgId)
        {
            // Unlike the admin path, this removes only these five exact names, so other roles that
            // contain the org id, such as licensed feature roles, stay.
            var excludeRoles = new List<string>
            {
                $"persona_{orgId}",
                $"personasecret_{orgId}",
                $"personamodule_{orgId}",
                $"uam_{orgId}",
                $"admin_{orgId}",
            };
            // For roles ["companyadmin","admin_42","reports_42"] and orgId "42" the result is
            // ["companyadmin","reports_42","companyuser","user_42"], because companyadmin is not
            // in the exclusion list.
            return roles.Where(x => !excludeRoles.Contains(x)).ToList().Union(new[] { "companyuser", "user_" + orgId }).ToList();
        }

    }
}
