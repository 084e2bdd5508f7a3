/*
 * Restores a user from the archived deactivated-user record named by ItemId. It first checks that
 * the record exists and that its organization matches the caller's, returning a single
 * ValidationFailure on either miss. It then branches on whether a person record already exists for
 * the archived UserId: if none, it queues a create-user command rebuilt from the archived data; if
 * one exists, it merges roles, adds the organization back, reactivates the person and user when
 * inactive, and queues a role-map regeneration. Either branch ends by deleting the archived
 * record, so a second call with the same ItemId fails with Not Found.
 */
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Uam.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.UAM
{
    public class ReactivateUserCommandHandler : ICommandHandler<ReactivateUserCommand, CommandResponse>
    {
        private readonly ILogger<ReactivateUserCommandHandler> _logger;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly IRequestRepository _requestRepository;
        private readonly IServiceClient _serviceClient;

        public ReactivateUserCommandHandler(ILogger<ReactivateUserCommandHandler> logger,
            ISecurityContextProvider securityContextProvider,
            IRequestRepository requestRepository,
            IServiceClient serviceClient)
        {
            _logger = logger;
            _securityContextProvider = securityContextProvider;
            _requestRepository = requestRepository;
            _serviceClient = serviceClient;
        }

        public CommandResponse Handle(ReactivateUserCommand command)
        {
            return HandleAsync(command).Result;
        }

        public async Task<CommandResponse> HandleAsync(ReactivateUserCommand command)
        {
            _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
            // The caller's security context is read before the null check because its
            // OrganizationId, TenantId and SiteId are needed in every later step.
            var deactivedUser = await _requestRepository.GetArcDeactivatedUser(command.ItemId);
            var securityContext = _securityContextProvider.GetSecurityContext();
            if (deactivedUser == null)
            {
                var invalidOperation = new ValidationFailure("ItemId", $"Not Found");
                return new CommandResponse(new ValidationResult(new[] { invalidOperation }));
            }
            // Blocks reactivation across organizations: nothing is written or queued unless the
            // archived OrganizationId equals the caller's.
            if(deactivedUser.OrganizationId != securityContext.OrganizationId)
            {
                var invalidOperation = new ValidationFailure("Permission", $"You are not allowed to reactivate the user");
                return new CommandResponse(new ValidationResult(new[] { invalidOperation }));
            }
            var person = await _requestRepository.GetPersonByUserId(deactivedUser.UserId);
            if (person == null)
            {
                // Rebuilds the account entirely from archived fields, plus TenantId and SiteId
                // from the caller; UserName reuses Email, and Roles.ToArray throws if the archived
                // Roles is null.
                var command1 = new CreateUserCommand()
                {
                    TenantId = securityContext.TenantId,
                    ItemId = deactivedUser.UserId,
                    CreateDate = deactivedUser.AdditionalInfo.CreateDate,
                    SiteId = securityContext.SiteId,
                    Language = deactivedUser.AdditionalInfo.Language,
                    Salutation = deactivedUser.AdditionalInfo.Salutation,
                    LastName = deactivedUser.AdditionalInfo.LastName,
                    FirstName = deactivedUser.AdditionalInfo.FirstName,
                    Tags = deactivedUser.AdditionalInfo.Tags,
                    Email = deactivedUser.Email,
                    UserName = deactivedUser.Email,
                    Roles = deactivedUser.Roles.ToArray(),
                    RegisteredBy = RegisteredBy.UserSelfService,
                    DisplayName = deactivedUser.AdditionalInfo.DisplayName,
                    PersonInfo = new Dictionary<string, object>
                    {
                        {"Sex", deactivedUser.AdditionalInfo.Sex},
                    }
                };
                // The result of SendToQueue is not inspected, so the method goes on to remove the
                // archived record whatever the queue call returns.
                _serviceClient.SendToQueue<CommandResponse>("SignatureBusinessQueue", command1);
            }
            else
            {
                var userRoles = await _requestRepository.GetUserRoles(deactivedUser.UserId);
                // Union keeps the current roles first, then adds archived roles not already
                // present, e.g. current ["a","b"] and archived ["b","c"] give ["a","b","c"].
                userRoles = userRoles.Union(deactivedUser.Roles).ToList();
                await _requestRepository.UpdateUserRoles(deactivedUser.UserId, userRoles);
                // The person record gets the same merged list as the user store, so both hold
                // identical roles after this step.
                person.Roles = userRoles.ToArray();
                // Appends the archived organization entry to the person's list without checking
                // whether it is already there; OrganizationList must be non-null.
                person.OrganizationList.Add(deactivedUser.Organization);
                await _requestRepository.UpdatePersonOrganizationListWithRoles(person);

                // Only an inactive person triggers reactivation, and the person is reactivated
                // before the user; an active person skips both calls.
                if(!person.Active)
                {
                    await _requestRepository.ReactivatePersonAsync(deactivedUser.UserId);
                    await _requestRepository.ReactivateUserAsync(deactivedUser.UserId);
                }
                // The role-map regeneration is queued only on this branch, and the modifier fields
                // come from the caller's security context, which is fetched again for each field.
                _serviceClient.SendToQueue<bool>("SignatureBusinessQueue", new GenerateUserRoleMapCommand
                {
                    Email = deactivedUser.Email,
                    FromClassName = "ReactivateUserCommandHandler",
                    SendDateTime = DateTime.Now,
                    ServiceName = "SignatureBusiness",
                    OrganizationId = _securityContextProvider.GetSecurityContext().OrganizationId,
                    ModifiedById = _securityContextProvider.GetSecurityContext().UserId,
                    ModifiedByEmail = _securityContextProvider.GetSecurityContext().Email
                });
            }
            // Runs after both branches, so the archive entry is deleted even when the user was
            // only queued for creation.
            await _requestRepository.RemoveArcDeactivatedUser(command.ItemId);
            return new CommandResponse();
        }
    }
}
