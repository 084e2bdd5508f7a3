/*
 * Handles a signup that comes from an external source: it decides whether the email may go ahead,
 * records the signup and queues an organization-creation message. Process runs the duplicate check
 * first. It then saves a signup record whose ItemId is carried in the queued message, linking the
 * two. The duplicate check looks only at the first person found for the email and at the user who
 * created that person, comparing the person's organizations with a configured free-app
 * organization ID.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;
using Dalsalix.Blocks.Business.Signature.Services.DTO;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.DomainServices
{
    public class ExternalSignupService : IExternalSignupService
    {
        private readonly ILogger<ExternalSignupService> _logger;
        private readonly ITokenRepository _tokenRepo;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly IServiceClient _serviceClient;
        private readonly IRequestRepository _requestRepository;
        private readonly IConfiguration _configuration;
        public ExternalSignupService(
            ILogger<ExternalSignupService> logger,
            ITokenRepository tokenRepo,
            ISecurityContextProvider securityContextProvider,
            IServiceClient serviceClient,
            IRequestRepository requestRepository,
            IConfiguration configuration)
        {
            _logger = logger;
            _tokenRepo = tokenRepo;
            _securityContextProvider = securityContextProvider;
            _serviceClient = serviceClient;
            _requestRepository = requestRepository;
            _configuration = configuration;
        }
        /// <summary>
        /// Returns true to block a signup. Person and creator found, only the free-app org:
        /// allowed. Person and creator found, several orgs including the free-app one: blocked. Any
        /// other case: blocked only when a stored external-signup record exists for the email.
        /// </summary>
        public async Task<bool> IsAlreadyCreateByIt(string email, string source)
        {
            var result = await _tokenRepo.GetSignupToDalsalixAppFromExteranlSource(email);
            var allDatas = await _requestRepository.GetPersonsByEmail(email);
            // Only the first person returned for the email is considered, even when several share
            // it.
            var firstFoundPerson = allDatas.FirstOrDefault();
            var createdByUser = await _requestRepository.GetUser(firstFoundPerson?.CreatedBy);
            string freeAppOrgId = _configuration["FreeAppOrganizationId"];
            // For example, OrganizationList [free] returns false, [free, other] returns true, and
            // [other] falls through to the stored-record check.
            if (HasOnlyFreeAppOrganization(createdByUser, firstFoundPerson, freeAppOrgId))
            {
                _logger.LogInformation("Let the user continue..");
                return false;
            }
            else if (HasMultipleOrganizations(createdByUser, firstFoundPerson, freeAppOrgId))
            {
                _logger.LogError("Failed validation for HasMultipleOrganizations");
                return true;
            }
            else
            {
                // Reached when no person or creator is found, or when the person's organizations
                // do not include the free-app organization.
                if (result is null)
                    return false;
                else
                    return true;
            }
        }
        private static bool HasOnlyFreeAppOrganization(DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User user, DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person firstPerson, string freeAppOrgId)
        {
            // Count 1 plus a match means the free-app organization is the person's only
            // organization; a null user or person makes this false.
            return (user != null) && (firstPerson != null) && (firstPerson.OrganizationList.Count == 1) && (firstPerson.OrganizationList.Any(x => x.OrganizationId == freeAppOrgId));
        }
        private static bool HasMultipleOrganizations(DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User user, DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person firstPerson, string freeAppOrgId)
        {
            // This is true only when the free-app organization is one of at least two
            // organizations on the person.
            return (user != null) && (firstPerson != null) && (firstPerson.OrganizationList.Count > 1) && (firstPerson.OrganizationList.Any(x => x.OrganizationId == freeAppOrgId));
        }

        public async Task<(string message, bool success)> Process(ExternalSignupCommand command)
        {
            // The trimmed, lower-cased source is used only for the check; the raw command.Source
            // is what gets stored and matched later.
            if (await IsAlreadyCreateByIt(command.UserEmail, command.Source.Trim().ToLower()))
            {
                _logger.LogError("This user has already created organization by this media -- {0}", command.Source);
                return ($"This user has already created organization by {command.Source}", false);
            }
            // The record is saved before queueing so that its ItemId can travel in the queued
            // command.
            var itemId = await InsertSignupToDalsalixAppFromExteranlSource(command);

            // The boolean result is not used, and the success message below means the work was
            // queued, not that an organization exists.
            ProcessCreateOrganization(command, itemId);



            return ("Processing has been started", true);
        }

        /// <summary>
        /// Builds the sign-up payload from the command's user and organization fields and always
        /// returns true once the message is sent.
        /// </summary>
        public bool ProcessCreateOrganization(ExternalSignupCommand command, string itemId)
        {
            var payload = new SignupToDalsalixAppFromExteranlSourceCommand
            {
                User = new SignUpUser { FirstName = command.FirstName, LastName = command.LastName, Email = command.UserEmail, PhoneNumber = command.PhoneNumber },
                Organization = new SignUpOrganization { Name = command.OrganizationName },
                SignupToDalsalixAppFromExteranlSourceId = itemId,
            };
            // The raw command.Source is matched here, not the trimmed, lower-cased form used in
            // the duplicate check.
            if (Contacts.Constants.Free_App_Sources.Contains(command.Source))
            {
                payload.Organization.MetaTags = new[] { "free_app" };
            }
            // Nothing in this method reads a reply from the listener.
            _serviceClient.SendToQueue<SignupToDalsalixAppFromExteranlSourceResponse>("Arc.Organization.Listener", payload);
            return true;
        }

        private async Task<string> InsertSignupToDalsalixAppFromExteranlSource(ExternalSignupCommand command)
        {
            // The whole command is stored along with the email and source, so the stored-record
            // check in IsAlreadyCreateByIt can find it by email. LastUpdateDate uses local time.
            var payload = new SignupToDalsalixAppFromExteranlSource
            {
                ItemId = Guid.NewGuid().ToString(),
                Command = command,
                Email = command.UserEmail,
                Source = command.Source,
                LastUpdateDate = DateTime.Now,
                CreatedBy = _securityContextProvider.GetSecurityContext().UserId,
                LastUpdatedBy = _securityContextProvider.GetSecurityContext().UserId
            };
            await _tokenRepo.SaveSignupToDalsalixAppFromExteranlSource(payload);
            return payload.ItemId;
        }
    }
}
