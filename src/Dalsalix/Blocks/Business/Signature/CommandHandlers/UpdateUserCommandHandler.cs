/*
 * Updates a user's details and roles within the caller's current organization. After validation
 * and an organization check, it normalizes the command and stores self-edits. It then replaces the
 * roles tied to the current organization with the requested ones, in both the user and the person
 * records. A user with no role for this organization yet gets a role map for it, an invitation
 * email and a new lead record. Finally the tag role map is rebuilt, and a
 * GenerateUserRoleMapCommand is queued for the user's email. All work shares the security context
 * read from ISecurityContextProvider.
 */
using Dalsalix.Arc.Entities.ArcLead;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;

using Microsoft.Extensions.Logging;

using FluentValidation.Results;

using Newtonsoft.Json;

using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.EmailAudit;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.NotificationService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.MailService.Services.Commands;
using DalsalixBlocks.Uam.Commands;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

using UpdateUserCommand = DalsalixBlocks.Uam.Commands.UpdateUserCommand;

namespace Dalsalix.Blocks.Business.Signature.CommandHandlers
{
    public class UpdateUserCommandHandler : ICommandHandler<UpdateUserCommand, CommandResponse>
    {
        private readonly ILogger<UpdateUserCommandHandler> _logger;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly AccessTokenProvider _accessTokenProvider;
        private readonly IRequestRepository _requestRepository;
        private readonly IServiceClient _serviceClient;
        private readonly LeadHelperService _leadHelperService;
        private readonly EmailHelperService _emailHelperService;
        private readonly IValidationHelper _validationHelper;

        public UpdateUserCommandHandler(IServiceClient serviceClient
        , IRequestRepository requestRepository, ILogger<UpdateUserCommandHandler> logger,
            ISecurityContextProvider securityContextProvider,
            AccessTokenProvider accessTokenProvider, LeadHelperService leadHelperService, EmailHelperService emailHelperService,
            IValidationHelper validationHelper)
        {
            _validationHelper = validationHelper;
            _requestRepository = requestRepository;
            _logger = logger;
            _securityContextProvider = securityContextProvider;
            _accessTokenProvider = accessTokenProvider;
            _serviceClient = serviceClient;
            _leadHelperService = leadHelperService;
            _emailHelperService = emailHelperService;
        }

        public CommandResponse Handle(UpdateUserCommand command)
        {
            return HandleAsync(command).Result;
        }
        /// <summary>
        /// Steps run strictly in order, and a failing awaited repository call stops the rest, so
        /// earlier writes stay applied. Only validation and a missing organization id produce an
        /// error response; success returns an empty CommandResponse.
        /// </summary>
        public async Task<CommandResponse> HandleAsync(UpdateUserCommand command)
        {
            var validationResult = await _validationHelper.Validate(command);
            if (!validationResult.IsValid)
                return new CommandResponse(validationResult);

            var organizationId = _securityContextProvider.GetSecurityContext().OrganizationId;
            // The organization id must be non-blank, because GetModifiedUserRoles uses it as a
            // substring filter; an empty id would match every role.
            if (string.IsNullOrWhiteSpace(organizationId))
            {
                return new CommandResponse(new ValidationResult(new[]
                {
                    new ValidationFailure("Organization Id",
                        "Without organizationId you are not allowed to update user.")
                }));
            }

            // A null Salutation becomes an empty string and Email is lowercased; Email must be
            // non-null here or ToLower throws.
            command.Salutation = command.Salutation == null ? string.Empty : command.Salutation;
            command.Email = command.Email.ToLower();

            // Extra profile updates run only when the user edits themselves; role updates below
            // run for every user.
            if (command.UserId == _securityContextProvider.GetSecurityContext().UserId)
            {
                await _requestRepository.UpdateUserSelf(command);
            }

            _logger.LogInformation($"{MethodInfo.GetCurrentMethod().DeclaringType.FullName} - {MethodInfo.GetCurrentMethod().Name} - Time {DateTime.Now} -" +
               $"For Command - {JsonConvert.SerializeObject(command)}");

            // GetTheRole reduces the role list to a single person-level role before the roles are
            // rewritten.
            await _requestRepository.PutOrganizationInPerson(command.Email, organizationId, GetTheRole(command.Roles.ToList()));

            var previousUserRoles = await _requestRepository.GetUserRoles(command.UserId);

            // Both the user and person records receive the same merged list, so they stay
            // consistent.
            var modifiedUserRoles = GetModifiedUserRoles(previousUserRoles, command.Roles.ToList());


            await _requestRepository.UpdateUserRoles(command.UserId, modifiedUserRoles);

            await _requestRepository.UpdatePersonRoles(command.UserId, modifiedUserRoles);


            var check = await _requestRepository.CheckOrganizationSpecificRoleExist(command.UserId, organizationId);

            // A user with no role for this organization yet is being added to it, which is why the
            // invitation and lead creation happen only here.
            if (!check)
            {
                await _requestRepository.GenerateUserRoleMapForUserForANewOrganizarion(command.UserId, organizationId);

                var person = await _requestRepository.GetPersonByUserId(command.UserId);

                if (person != null)
                {
                    // The stored person details replace the command's email and names, so the
                    // invitation and lead use the existing record rather than the submitted
                    // values.
                    command.Email = person.Email;
                    command.FirstName = person.FirstName;
                    command.LastName = person.LastName;
                }

                await ProcessOrgInvitationEmail(command);

                // AddLeadThroughLeadService is not awaited here; the lead is tagged "arc-user" and
                // marked as joined from the portal.
                _leadHelperService.AddLeadThroughLeadService(new AddContactCommand
                {
                    ItemId = Guid.NewGuid().ToString(),
                    ProposedUserId = command.UserId,
                    Salutation = command.Salutation,
                    Email = command.Email,
                    FirstName = command.FirstName,
                    LastName = command.LastName,
                    MetaTags = new List<string>
                    {
                        "arc-user"
                    },
                    JoinedFrom = "PORTAL_USER",
                    ContactSource = EventSources.ArcUser
                });
            }

            // Delete runs before insert, so the tag map ends up holding exactly the roles in this
            // command for this organization.
            await _requestRepository.DeleteTagsUserRoleMap(command.UserId, organizationId);
            await _requestRepository.InsertTagsUserRoleMap(command.UserId, organizationId, command.Roles.ToList());


            // The user is reloaded, and its ItemId is used to find the person whose email goes on
            // the queued command.
            var user = await _requestRepository.GetUser(command.UserId);

            var person2 = await _requestRepository.GetPersonByUserId(user.ItemId);



            // The queued message records who made the change through the caller's organization,
            // user id and email from the security context.
            _serviceClient.SendToQueue<bool>("SignatureBusinessQueue", new GenerateUserRoleMapCommand
            {
                Email = person2.Email,
                FromClassName = "UpdateUserCommandHandler",
                SendDateTime = DateTime.Now,
                ServiceName = "SignatureBusiness",
                OrganizationId = _securityContextProvider.GetSecurityContext().OrganizationId,
                ModifiedById = _securityContextProvider.GetSecurityContext().UserId,
                ModifiedByEmail = _securityContextProvider.GetSecurityContext().Email,

            });

            return new CommandResponse();
        }

        /// <summary>
        /// Returns "companyadmin" when that exact role is present, and "companyuser" for any other
        /// list, including an empty one.
        /// </summary>
        private string GetTheRole(List<string> roles)
        {
            if (roles.Contains("companyadmin"))
            {
                return "companyadmin";
            }

            return "companyuser";
        }


        /// <summary>
        /// Drops every previous role whose text contains the current organization id, then unions
        /// in the requested roles without duplicates. For example, previous ["org1-admin",
        /// "org2-user"], organization "org1" and requested ["companyuser"] give ["org2-user",
        /// "companyuser"].
        /// </summary>
        private List<string> GetModifiedUserRoles(List<string> previousUserRoles, List<string> requiredRolesToBeAdded)
        {
            var organizationId = _securityContextProvider.GetSecurityContext().OrganizationId;

            var rolesWithOutOrganizationId = previousUserRoles.Where(x => !x.Contains(organizationId)).ToList();

            var modifiedUserRoles = rolesWithOutOrganizationId.Union(requiredRolesToBeAdded).ToList();

            return modifiedUserRoles;
        }

        private async Task<string> GetTheAccessTokenOfAdmin()
        {
            var tenantId = _securityContextProvider.GetSecurityContext().TenantId;

            return await _accessTokenProvider.CreateForUserAsync(TokenInfo.CreateForUser(tenantId, Guid.NewGuid().ToString(), new[] { "globaladmin" }));
        }

        /// <summary>
        /// Sends the "Existing_User_Invitation" template to the command's email, filling in the
        /// user's name, the sender's display name, the organization name and an "Admin" or "User"
        /// label. The language comes from the command, falling back to the caller's language when
        /// blank. A failed send is only logged and does not change the handler's response.
        /// </summary>
        private async Task ProcessOrgInvitationEmail(UpdateUserCommand command)
        {
            var emailTemplateName = "Existing_User_Invitation";

            var context = _securityContextProvider.GetSecurityContext();

            var organizationName = await _requestRepository.GetNameOfOrganizationById(context.OrganizationId);

            var userRole = command.Roles.Contains("companyadmin") ? "Admin" : "User";

            var dynamicObject = new Dictionary<string, string>()
            {
                {"userName", command.FirstName + ' ' + command.LastName},
                {"senderName", context.DisplayName},
                {"organizationName", organizationName},
                {"userRole", userRole }
            };

            var subjectDynamicObject = new Dictionary<string, string>()
            {
                {"userRole", userRole},
                {"organizationName", organizationName}
            };

            var SendMailToEmailCommand = new SendMailToEmailCommand
            {
                Attachments = new string[0],
                Bcc = new string[0],
                Cc = new string[0],
                ReplyTo = new string[0],
                Language = string.IsNullOrWhiteSpace(command.Language) ? context.Language : command.Language,
                Purpose = emailTemplateName,
                To = new[]
                  {
                           command.Email
                    },
                DataContext = dynamicObject,
                Subject = subjectDynamicObject
            };

            var mailStatus = await _emailHelperService.SendAsync(SendMailToEmailCommand, null);

            if (!mailStatus)
            {
                _logger.LogError($"Error in sending mail on {emailTemplateName} for {command.Email}");
            }
        }
    }
}
