/*
 * Handles an incoming mail addressed to the Arc mailbox. ProcessAsync gathers every recipient
 * except the Arc address, finds the sender's organization, splits recipients into known lead ids
 * and unknown addresses, and saves the conversation for the known ones. For unknown addresses,
 * HandleNotExistingLeads creates a login link, wraps it in a short URL and emails the sender a
 * link that carries those addresses, stopping at the first failed step. Every outbound call uses a
 * tenant-admin access token created from the current security context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices;
using Dalsalix.Blocks.Business.Signature.Services.EmailSenderService;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Exceptions;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System.Reflection;
using Newtonsoft.Json;
using DalsalixBlocks.URLShortener.Driver;
using DalsalixBlocks.URLShortener.Commands;
using Dalsalix.Blocks.Business.Signature.Services.DTO;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using DalsalixBlocks.Genesis.Framework.Repositories.RepositoryResultModel;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Genesis.Framework.PDS.Entity;
using MongoDB.Driver;
using Microsoft.Extensions.Configuration;
using MongoDB.Bson;
using DalsalixBlocks.Genesis.Framework;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Token;

namespace Dalsalix.Blocks.Business.Signature.Services.EmailScannerService
{
    public class EmailReceivingDomainService
    {
        private readonly IEmailService emailService;
        private readonly IAppSettings appSettings;
        private readonly IServiceClient serviceClient;
        private readonly IUrlShortenerClient urlShortenerClient;
        private readonly ILogger<CampaignUpdateDomainService> logger;
        private readonly IArcBusinessRepository arcBusinessRepository;
        private readonly ISecurityContextProvider securityContextProvider;
        private readonly AccessTokenProvider accessTokenProvider;
        /// <summary>
        /// API version sent with user access management calls, read from configuration once at
        /// construction.
        /// </summary>
        private readonly string userAccessManagementServiceBaseUriVersion;

        public EmailReceivingDomainService(IAppSettings appSettings, IEmailService emailService, IServiceClient serviceClient,
            IUrlShortenerClient urlShortenerClient, IArcBusinessRepository arcBusinessRepository, ILogger<CampaignUpdateDomainService> logger,
            IConfiguration configuration, AccessTokenProvider accessTokenProvider, ISecurityContextProvider securityContextProvider)
        {
            this.logger = logger;
            this.appSettings = appSettings;
            this.serviceClient = serviceClient;
            this.emailService = emailService;
            this.urlShortenerClient = urlShortenerClient;
            this.arcBusinessRepository = arcBusinessRepository;
            this.securityContextProvider = securityContextProvider;
            this.accessTokenProvider = accessTokenProvider;
            userAccessManagementServiceBaseUriVersion = configuration["UserAccessManagementServiceBaseUri_Version"];
        }

        public async Task<bool> ProcessAsync(EmailReceivingCommand command)
        {
            // Loaded once per mail; it supplies both the Arc address to exclude and the templates
            // used later for unknown leads.
            ArcConfiguration arcConfiguration = await arcBusinessRepository.GetArcConfigurationAsync();

            string arcEmailId = arcConfiguration.ArcEmail.ToLower();


            List<string> allEmailsExceptArcEmail = command.To.Select(to => to.ToLower())
                                                    .Union(command.Cc.Select(cc => cc.ToLower()))
                                                    .Union(command.Bcc.Select(bcc => bcc.ToLower()))
                                                    .ToList();

            var securityContext = securityContextProvider.GetSecurityContext();

            allEmailsExceptArcEmail = allEmailsExceptArcEmail.Except(new[] {arcEmailId}).ToList();

            // The organization is looked up by the sender address as received, not lowercased;
            // when none is found, nothing is saved or sent and the method still returns true.
            var organizationId = await arcBusinessRepository.GetTheOrganizationId(command.From);
            if(!string.IsNullOrEmpty(organizationId)){
                (List<string> existingLeadsId, List<string> notExistingLeads) = await SeperateEmails(allEmailsExceptArcEmail, organizationId);

            var recipientPerson =await arcBusinessRepository.GetPersonByEmailAsync(command.From);

            // Unknown addresses are handled before the save, and the save runs whatever that step
            // returns.
            if (notExistingLeads.Any()) {
                await HandleNotExistingLeads(recipientPerson, arcConfiguration, securityContext, notExistingLeads);
            }

            await arcBusinessRepository.SaveLeadConversation(existingLeadsId, command);

            }

            // Every path that completes returns true; failures appear only as exceptions or log
            // entries.
            return true;
        }

        private async Task<bool> HandleNotExistingLeads(Person recipientPerson, ArcConfiguration arcConfiguration, SecurityContext securityContext,
            IEnumerable<string> notExistingLeadEmails) {

            // This one GUID is the login link id, the short URL's ItemId, the first template
            // argument and the last path segment of the emailed URL, tying all four together.
            string? logInLinkId = Guid.NewGuid().ToString();

            var createLogInLinkCommandPayload = new[] { new
                {
                    LogInLinkId = logInLinkId,
                    SecurityUserId = recipientPerson.ItemId,
                    ExpireAt = DateTime.UtcNow.AddDays(10)
                }
        };

            // One tenant-admin token serves both the login link request and the email send below.
            string? accessToken = await accessTokenProvider.CreateForTenantAdminAsync(securityContext.TenantId);

            // recipientPerson must be non-null, since its ItemId, Email, DisplayName and Language
            // are read without checks.
            var createLogInLinkResponse = await serviceClient.SendToHttpAsync<CommandResponse>(
                HttpMethod.Post,
                appSettings.UserAccessManagementServiceBaseUri,
                userAccessManagementServiceBaseUriVersion,
                "UserAccessManagement/SecurityCommand/CreateLogInLink",
                createLogInLinkCommandPayload,
                accessToken
            );

            // A call counts as successful only with HTTP 200, StatusCode 0, no error messages and
            // a blank external error; any other result stops here before a short URL is made.
            var isLogInLinkCreated = createLogInLinkResponse.HttpStatusCode == HttpStatusCode.OK
                   && (createLogInLinkResponse.StatusCode == 0 && !createLogInLinkResponse.ErrorMessages.Any())
                     && (string.IsNullOrWhiteSpace(createLogInLinkResponse.ExternalError));

            if (!isLogInLinkCreated)
            {
                logger.LogError("CreateLogInLink", new[] { "Error in creating login link for person id: " + recipientPerson.ItemId });
                return false;
            }

            string? emailCommaSaparated = string.Join(",", notExistingLeadEmails);

            var uriEmails = Base64UrlEncoder.Encode(emailCommaSaparated);


            // The template receives the link id as {0} and the encoded addresses as {1}.
            var clickOnceSignInUrl = string.Format(arcConfiguration.ClickOnceSignInUriTemplate, logInLinkId, uriEmails);

            var createShortenUrlCommand = new CreateShortUrlCommand
            {
                ItemId = logInLinkId,
                Uri = clickOnceSignInUrl,
                UriOnForbidden = string.Empty
            };

            var createShortUrlResponse = await urlShortenerClient.CreateShortUrl(new[] { createShortenUrlCommand });

            var isShortUrlCreated = createShortUrlResponse.HttpStatusCode == HttpStatusCode.OK
                   && (createShortUrlResponse.StatusCode == 0 && !createShortUrlResponse.ErrorMessages.Any())
                     && (string.IsNullOrWhiteSpace(createShortUrlResponse.ExternalError));

            // The email is sent only if the short URL was created, so the sender never gets a link
            // that does not resolve.
            if (!isShortUrlCreated)
            {
                logger.LogError("UrlShortener", new[] { "Error in creating shorten uri for person id: " + recipientPerson.ItemId });
                return false;
            }


            // The short URL is the configured shortener base, a slash, then the link id, matching
            // the ItemId registered above.
            string? loginLinkUrl = arcConfiguration.UrlShortnerServiceUriWithVersion + "/" + logInLinkId;


            // The email goes to the sender, not to the unknown leads; the template receives the
            // display name, the short login URL and the plain comma-separated addresses.
            var emailPayload = new EmailPayload
            {
                To = recipientPerson.Email,
                DataContext = new Dictionary<string, string>
                        {
                            {
                                "DisplayName",
                                recipientPerson.DisplayName
                            },
                            {
                                "LoginLinkUrl",
                                loginLinkUrl
                            },
                            {
                                "Emails",
                                emailCommaSaparated
                            }
                        },
                Language = recipientPerson.Language,
                TemplateName = arcConfiguration.EmailTemplateName
            };

            if (!await emailService.SendAsync(emailPayload, accessToken))
            {
                logger.LogError("SendEmail", new[] { "Error in sending email to: " + recipientPerson.Email });
                return false;
            }
            return true;
        }




        /// <summary>
        /// Resolves each address in turn with one awaited repository call, keeping input order; a
        /// found id goes to the first list, and an address whose lookup returns null or empty goes
        /// to the second.
        /// </summary>
        private async Task<(List<string> existingLeadsId, List<string> notExistingLeads)> SeperateEmails(List<string> allEmails, string organizationId)
        {
            var existingLeadsId = new List<string>();
            var notExistingLeads = new List<string>();
            foreach (var lead in allEmails)
            {
                var leadId = await arcBusinessRepository.GetLeadId(lead, organizationId);
                if (!string.IsNullOrEmpty(leadId))
                {
                    existingLeadsId.Add(leadId);
                }
                else
                {
                    notExistingLeads.Add(lead);
                }
            }

            // Logs both lists as JSON so each mail's split can be traced.
            logger.LogInformation($"Custom Log: -- " +
                    $"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} " +
                    $"-For Existing Lead - {JsonConvert.SerializeObject(existingLeadsId)} " +
                    $"-For Not Existing Lead - {JsonConvert.SerializeObject(notExistingLeads)}");



            return new(existingLeadsId, notExistingLeads);
        }
    }
}
