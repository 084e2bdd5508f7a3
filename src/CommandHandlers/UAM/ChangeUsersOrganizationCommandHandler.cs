/*
 * For each entry in the command's payload, this moves a person and the matching user from an old
 * organization id to a new one, then queues a role-map regeneration message for that person.
 * Entries whose two ids are equal, or whose person cannot be found under the old id, are skipped
 * entirely. If the person's organization list does not yet hold the new id, role strings are
 * rewritten from the old id to the new one and the old list entry is overwritten with the new
 * organization's data. Otherwise the old organization is dropped from both roles and list. In both
 * branches the list is only touched when the role update reported true.
 */
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.UAM
{
    public class ChangeUsersOrganizationCommandHandler : ICommandHandler<ChangeUsersOrganizationCommand, bool>
    {
        private readonly ILogger<ChangeUsersOrganizationCommandHandler> _logger;
        private readonly IRequestRepository _repository;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly IServiceClient _serviceClient;

        public ChangeUsersOrganizationCommandHandler(
            ILogger<ChangeUsersOrganizationCommandHandler> logger,
            IRequestRepository repository,
            ISecurityContextProvider securityContextProvider,
            IServiceClient serviceClient)
        {
            _logger = logger;
            _repository = repository;
            _securityContextProvider = securityContextProvider;
            _serviceClient = serviceClient;
        }
        public bool Handle(ChangeUsersOrganizationCommand command)
        {
            // Blocks on the async path; GetAwaiter().GetResult() rethrows the original exception
            // rather than an AggregateException.
            return HandleAsync(command).GetAwaiter().GetResult();
        }
        public async Task<bool> HandleAsync(ChangeUsersOrganizationCommand command)
        {
            foreach (var payload in command.Payload)
            {
                // Nothing to move, so no repository call and no queued message for this entry.
                if (payload.OldOrgId == payload.NewOrgId)
                {
                    continue;
                }

                // The person is looked up under the old organization, so an email not linked to
                // that organization ends up here as null.
                var person = await _repository.GetPersonByEmailOrganizationId(payload.OldOrgId, payload.Email);
                if (person == null)
                {
                    _logger.LogInformation($"Person is null");
                    continue;
                }

                // The swap branch runs only when the new organization is absent from the list, so
                // the list never ends up with two entries for the same id.
                if (CheckIsPossibleToSwap(person, payload))
                {
                    var result = await UpdateUserRoles(person.CreatedBy, payload);
                    _logger.LogInformation($"User ({payload.Email}) roles update result: {result}");
                    if (result)
                    {
                        var orgListResult = await UpdatePersonOrg(person, payload);
                        _logger.LogInformation($"Person ({payload.Email}) organization list update {orgListResult}");
                    }
                }
                // not possible to swap, remove old org from roles
                else
                {
                    var result = await RemoveUserRolesFromOrg(person.CreatedBy, payload);
                    _logger.LogInformation($"User ({payload.Email}) roles remove result: {result}");
                    if (result)
                    {

                        var orgListResult = await RemoveOrgFromPerson(person, payload);
                        _logger.LogInformation($"Person ({payload.Email}) organization list update {orgListResult}");
                    }
                }
                // Queued for every entry that got this far, whether or not the role or list
                // updates succeeded.
                SendToDratatia(person.Email);
            }


            // The result does not reflect per-entry failures; those only appear in the log.
            return true;
        }

        private async Task<bool> RemoveUserRolesFromOrg(string createdBy, UserToSwapOrganization command)
        {
            var user = await _repository.GetUserByPersonCreatedByAndEmail(createdBy, command.Email);

            if (user == null)
            {
                return false;
            }

            // Any role whose text contains the old id is dropped, e.g. with old id X the role
            // admin_X is removed while admin_Y stays.
            user.Roles = user.Roles.Where(x => x.IndexOf(command.OldOrgId) < 0).ToArray();
            return await _repository.UpdateUserRoles(user);
        }

        private async Task<bool> RemoveOrgFromPerson(Person person, UserToSwapOrganization command)
        {
            var organization = await _repository.GetOrganization(command.NewOrgId);
            // Keeps every entry except those for the old id; a null list stays null.
            person.OrganizationList = person?.OrganizationList?.Where(x => x.OrganizationId != command.OldOrgId)?.ToList();
            return await _repository.UpdatePersonOrganizationList(person);
        }

        private bool CheckIsPossibleToSwap(Person person, UserToSwapOrganization command)
        {
            return person.OrganizationList.FirstOrDefault(x => x.OrganizationId == command.NewOrgId) == null;
        }

        private async Task<bool> UpdateUserRoles(string createdBy, UserToSwapOrganization command)
        {
            var user = await _repository.GetUserByPersonCreatedByAndEmail(createdBy, command.Email);

            if (user == null)
            {
                return false;
            }

            // Every occurrence of the old id inside each role is replaced, so with old X and new Y
            // the role admin_X becomes admin_Y.
            user.Roles = user.Roles.Select(x => x.Replace(command.OldOrgId, command.NewOrgId)).ToArray();
            return await _repository.UpdateUserRoles(user);
        }

        private async Task<bool> UpdatePersonOrg(Person person, UserToSwapOrganization command)
        {


            var organization = await _repository.GetOrganization(command.NewOrgId);
            // Matching entries are changed in place and the same objects are put into the new
            // list.
            person.OrganizationList = person?.OrganizationList?.Select(x =>
            {
                if (x.OrganizationId == command.OldOrgId)
                {
                    x.CreatedDate = organization.CreateDate;
                    x.OrganizationId = organization.ItemId;
                    x.OrganizationName = organization.Name;
                }

                return x;
            }).ToList();

            return await _repository.UpdatePersonOrganizationList(person);
        }

        private void SendToDratatia(string email)
        {
            _logger.LogInformation("Sending to dratatia from ChangeUsersOrganizationCommandHandler");
            // The organization and modifier fields come from the caller's security context, not
            // from the payload entry.
            _serviceClient.SendToQueue<bool>("SignatureBusinessQueue", new GenerateUserRoleMapCommand
            {
                Email = email,
                FromClassName = "ChangeUsersOrganizationCommandHandler",
                SendDateTime = DateTime.Now,
                ServiceName = "SignatureBusiness",
                OrganizationId = _securityContextProvider.GetSecurityContext().OrganizationId,
                ModifiedById = _securityContextProvider.GetSecurityContext().UserId,
                ModifiedByEmail = _securityContextProvider.GetSecurityContext().Email
            });
        }
    }
}
