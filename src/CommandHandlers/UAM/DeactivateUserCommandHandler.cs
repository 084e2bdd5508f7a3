/*
 * Deactivates a user within the caller's organization, which is taken from the security context.
 * After validation, it archives a snapshot of the person with the roles tied to that organization.
 * It then strips those roles and the organization's list entry from the person. If no organization
 * remains, the person and the user are deactivated. Finally it queues a role-map regeneration
 * message. The archive step comes first so that the snapshot still holds the roles and
 * organization entry that the later steps remove.
 */
using System.Reflection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.UAM
{
    public class DeactivateUserCommandHandler : ICommandHandler<DeactivateUserCommand, CommandResponse>
    {
        private readonly ILogger<DeactivateUserCommandHandler> _logger;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly IRequestRepository _requestRepository;
        private readonly IServiceClient _serviceClient;
        private readonly DeactivateUserValidator _validator;

        public DeactivateUserCommandHandler(
            ILogger<DeactivateUserCommandHandler> logger,
            ISecurityContextProvider securityContextProvider,
            IRequestRepository requestRepository,
            DeactivateUserValidator validator,
            IServiceClient serviceClient)
        {
            _logger = logger;
            _securityContextProvider = securityContextProvider;
            _requestRepository = requestRepository;
            _serviceClient = serviceClient;
            _validator = validator;
        }

        public CommandResponse Handle(DeactivateUserCommand command)
        {
            return HandleAsync(command).GetAwaiter().GetResult();
        }

        public async Task<CommandResponse> HandleAsync(DeactivateUserCommand command)
        {

            _logger.LogInformation(
                $"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");

            var validationResult = await _validator.ValidateAsync(command);
            if (!validationResult.IsValid)
            {
                // Validation failure returns before any read or write, so nothing is archived or
                // changed.
                return new CommandResponse(validationResult);
            }

            var orgId = _securityContextProvider.GetSecurityContext().OrganizationId;
            var person = await _requestRepository.GetPersonByUserId(command.UserId);
            var rolesOnDb = await _requestRepository.GetUserRoles(command.UserId);
            // A user with no stored roles is handled as having none, so the filters below do not
            // see null.
            var roles = rolesOnDb ?? new List<string>();

            // Must run before the role removal below, since the archive keeps the roles that
            // mention this organization.
            await InsertDeactivatedUser(command, person, roles, orgId);

            if (person.OrganizationList != null && person.OrganizationList.Count > 0)
            {
                // Substring match: with organization X, roles such as admin_X are removed and
                // roles for other organizations are kept.
                var userRoles = roles.Where(x => !(x.Contains(orgId)));
                await _requestRepository.UpdateUserRoles(command.UserId, userRoles.ToList());
                person.Roles = userRoles.ToArray();
                person.OrganizationList = person.OrganizationList
                .Where(x => x.OrganizationId != orgId).ToList();

                await _requestRepository.UpdatePersonOrganizationListWithRoles(person);
            }

            // Checked after the removal above, so a person whose only organization was this one is
            // fully deactivated here, as is one whose list was empty or null from the start.
            if (person.OrganizationList == null || person.OrganizationList.Count == 0)
            {
                await _requestRepository.DeactivatePersonAsync(command.UserId);
                await _requestRepository.DeactivateUserAsync(command.UserId);
            }

            // Sent on every successful run, whether or not the person was fully deactivated.
            _serviceClient.SendToQueue<bool>("SignatureBusinessQueue", new GenerateUserRoleMapCommand
            {
                Email = person.Email,
                FromClassName = "DeactivateUserCommandHandler",
                SendDateTime = DateTime.Now,
                ServiceName = "SignatureBusiness",
                OrganizationId = _securityContextProvider.GetSecurityContext().OrganizationId,
                ModifiedById = _securityContextProvider.GetSecurityContext().UserId,
                ModifiedByEmail = _securityContextProvider.GetSecurityContext().Email
            });

            return new CommandResponse();
        }

        private async Task InsertDeactivatedUser(DeactivateUserCommand command, DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person person, IEnumerable<string> roles, string orgId)
        {
            // The archived roles are built as anonymous and appuser, then the roles mentioning
            // this organization, with duplicates dropped by Union. Last comes companyadmin if
            // admin_{orgId} is among them, or companyuser if not. For example, organization X with
            // roles admin_X and user_Y gives anonymous, appuser, admin_X, companyadmin.
            var rolesList = new List<string>
            {
                "anonymous"
            };
            rolesList.Add("appuser");

            // Null when the list is null or has no entry for this organization; the archive record
            // then holds no organization.
            var organization = person.OrganizationList?.Find(x => x.OrganizationId == orgId);
            var userRoles = roles.Where(x => x.Contains(orgId));

            rolesList = rolesList.Union(userRoles).ToList();

            rolesList.Add(rolesList.Contains($"admin_{orgId}") ? "companyadmin" : "companyuser");

            var info = new DeactivatedAdditionalInfo
            {
                Language = person.Language,
                Salutation = person.Salutation,
                LastName = person.LastName,
                FirstName = person.FirstName,
                Tags = person.Tags,
                DisplayName = person.DisplayName,
                PhoneNumber = person.PhoneNumber,
                CreateDate = person.CreateDate,
                Sex = person.Sex
            };

            var deactivatedUser = new ArcDeactivatedUser
            {
                ItemId = Guid.NewGuid().ToString(),
                CreateDate = DateTime.Now,
                Roles = rolesList.ToArray(),
                UserId = command.UserId,
                OrganizationId = orgId,
                Email = person.Email,
                AdditionalInfo = info,
                Flag = DeactivatedUserFlag.Inactivate,
                Organization = organization,
                Tags = command.Tags
            };

            await _requestRepository.InsertArcDeactivatedUser(deactivatedUser);
        }
    }
}
