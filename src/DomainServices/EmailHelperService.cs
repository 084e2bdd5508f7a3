/*
 * Builds sign-in links for a person and enqueues mail, in both cases under a tenant-admin access
 * token for the current security context's tenant and organization. CreateLoginLink first
 * registers a new link ID and its expiry with a user access management HTTP endpoint. It then
 * fills the configured sign-in URI template with that ID, appends the organization, and can also
 * register the result with a URL shortener. Every remote response is judged by the same four
 * checks: HTTP 200, a success status, no error messages and an empty external error. Checked
 * failures are logged and returned as null or false.
 */
using Newtonsoft.Json;
using Dalsalix.Arc.Core;
using Dalsalix.Blocks.Business.Signature.Services.DTO;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.URLShortener.Driver;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using DalsalixBlocks.MailService.Driver;
using DalsalixBlocks.MailService.Services.Commands;
using Microsoft.Extensions.Logging;

namespace Dalsalix.Blocks.Business.Signature.Services.DomainServices
{
    public class EmailHelperService
    {
        private readonly ILogger<EmailHelperService> _logger;
        private readonly IMailServiceClient _mailServiceClient;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly AccessTokenProvider _tokenProvider;
        private readonly IHttpService _httpService;
        private readonly IUrlShortenerClient _urlShortenerClient;
        private readonly IConfiguration _configuration;

        public EmailHelperService(
            ILogger<EmailHelperService> logger,
            IMailServiceClient mailServiceClient,
            ISecurityContextProvider securityContextProvider,
            IConfiguration configuration,
            AccessTokenProvider tokenProvider,
            IHttpService httpService,
            IUrlShortenerClient urlShortenerClient
            )
        {
            _logger = logger;
            _mailServiceClient = mailServiceClient;
            _securityContextProvider = securityContextProvider;
            _tokenProvider = tokenProvider;
            _httpService = httpService;
            _urlShortenerClient = urlShortenerClient;
            _configuration = configuration;

        }

        /// <summary>
        /// Returns the link to put in an email for this person, or null when any checked step
        /// fails; emailTemplateName is used only in the error log.
        /// </summary>
        public async Task<string> CreateLoginLink(ArcAppConfig config, Person person, string emailTemplateName)
        {
            // The template needs these variables as arguments {1} and up, so no link is made
            // without them.
            if (config.ClickOnceSignInUriVariables == null)
            {
                _logger.LogError("Notify Loginlink Error: please set new anonymous class with variable properties placed in '" + config.ClickOnceSignInUriTemplate + "' ");
                return null;
            }

            // One ID serves as the stored login link ID, template argument {0}, the short-URL item
            // ID and the last path segment of the returned short link.
            var linkId = Guid.NewGuid().ToString();
            var orgId = _securityContextProvider.GetSecurityContext().OrganizationId;

            // The token is created for the tenant admin of the current tenant, scoped to the
            // caller's organization, and is sent with the login link request.
            var accessToken = await _tokenProvider.CreateForTenantAdminAsync(_securityContextProvider.GetSecurityContext().TenantId, organizationId: orgId);

            if (config == null)
            {
                _logger.LogError("No Configuration found");
                return null;
            }

            // An unset value gives 240 hours; a set value must be an integer string, because
            // int.Parse throws otherwise. For example, "72" makes the link expire 72 hours after
            // UtcNow.
            var expiration = config?.LogInLinkExpirationTimeInHours == null ? 240 : int.Parse(config.LogInLinkExpirationTimeInHours);

            (string ByAppLogInLinkId, string UserId, DateTime Expiration)[] ByAppLogInLinks = new[]
            {
                (linkId, person.ItemId, DateTime.UtcNow.AddHours(expiration))
            };

            // Posts a one-element array of (link ID, person ItemId, expiry) tuples to the endpoint
            // built from the configured base URL, version and path.
            var commandResponse = await _httpService.SendAsync<CommandResponse>(HttpMethod.Post,
                               _configuration["Microservice_Base_Url"],
                               _configuration["UserAccessManagementServiceBaseUri_Version"],
                               "UserAccessManagement/SecurityCommand/CreateLogInLink", ByAppLogInLinks, accessToken);

            _logger.LogInformation("Notify Loginlink: " + JsonConvert.SerializeObject(commandResponse));

            // If the link is not stored, handing it out would be pointless, so the method stops
            // before any URI is built.
            if (commandResponse.HttpStatusCode != HttpStatusCode.OK || !commandResponse.StatusCode.Equals(CommandStatusEnum.Success) || commandResponse.ErrorMessages.Any() || !string.IsNullOrWhiteSpace(commandResponse.ExternalError))
            {
                _logger.LogError("Notify Loginlink Error: " + "Error in creating login link of email on " + emailTemplateName + " for assaignee " + person.Email);
                return null;
            }

            // The link ID is placed ahead of the configured variables in a local array;
            // the link ID must be argument {0} of the template.
            var uriArguments = new object[] { linkId }.Concat(config.ClickOnceSignInUriVariables.Select(v => (object)v)).ToArray();
            // For example, a template ".../signin?l={0}&v={1}" with one variable "abc" gives
            // ".../signin?l=<linkId>&v=abc".
            var shortCode = string.Format(config.ClickOnceSignInUriTemplate, uriArguments);

            if (!string.IsNullOrWhiteSpace(orgId))
            {
                // The organization is joined with '&', so the formatted template is expected to
                // already contain a query string.
                shortCode += "&OrganizationId=" + orgId;
            }

            // With the shortener switched off, the caller gets the full sign-in URI itself.
            if (config.OffUrlShortner)
                return shortCode;


            // The shortener entry is keyed by linkId, which is how the short link built at the end
            // resolves to the full URI.
            var urlShortenerCommandResponse = await _urlShortenerClient.CreateShortUrl(new[]
            {
                new DalsalixBlocks.URLShortener.Commands.CreateShortUrlCommand()
                {
                    ItemId = linkId,
                    Uri = shortCode,
                    UriOnForbidden = string.Empty
                }
            });

            _logger.LogInformation("Notify UrlShortener: " + JsonConvert.SerializeObject(urlShortenerCommandResponse));

            if (urlShortenerCommandResponse.HttpStatusCode != HttpStatusCode.OK || !urlShortenerCommandResponse.StatusCode.Equals(CommandStatusEnum.Success) || urlShortenerCommandResponse.ErrorMessages.Any() || !string.IsNullOrWhiteSpace(urlShortenerCommandResponse.ExternalError))
            {
                _logger.LogError("Notify UrlShortener Error: " + "Error in creating shorten uri for person id: " + person.ItemId);
                return null;
            }

            // Only the shortener base plus the link ID is returned, not the full URI; for example,
            // base ".../s" gives ".../s/<linkId>".
            return config.UrlShortnerServiceUriWithVersion + "/" + linkId;
        }

        /// <summary>
        /// Enqueues the mail and returns true only when the response passes all four checks. orgId
        /// overrides the organization used to scope the token and otherwise defaults to the
        /// caller's organization.
        /// </summary>
        public async Task<bool> SendAsync(SendMailToEmailCommand sendMailToEmailCommand, string orgId = null)
        {
            orgId ??= _securityContextProvider.GetSecurityContext().OrganizationId;
            var accessToken = await _tokenProvider.CreateForTenantAdminAsync(_securityContextProvider.GetSecurityContext().TenantId, organizationId: orgId);

            var commandResponse = await _mailServiceClient.EnqueueMail(sendMailToEmailCommand, accessToken);
            if (commandResponse.HttpStatusCode != HttpStatusCode.OK || !commandResponse.StatusCode.Equals(CommandStatusEnum.Success) || commandResponse.ErrorMessages.Any() || !string.IsNullOrWhiteSpace(commandResponse.ExternalError))
            {
                // The logged reason is the first error message when there is one, otherwise the
                // external error.
                var errorMessage = commandResponse.ErrorMessages != null && commandResponse.ErrorMessages.Any() ? commandResponse.ErrorMessages.First() : commandResponse.ExternalError;
                _logger.LogError($"Error sending mail to : {JsonConvert.SerializeObject(sendMailToEmailCommand.To)} due to {errorMessage} and call to endpoint: {commandResponse.RequestUri} HttpStatusCode: {commandResponse.HttpStatusCode}");
            }
            else
            {
                _logger.LogError("Email send to : " + JsonConvert.SerializeObject(sendMailToEmailCommand.To));
            }

            // The four checks are evaluated again here rather than reused from the branch above,
            // so the result matches which branch logged.
            return commandResponse.HttpStatusCode == HttpStatusCode.OK && commandResponse.StatusCode.Equals(CommandStatusEnum.Success) && !commandResponse.ErrorMessages.Any() &&
                   string.IsNullOrWhiteSpace(commandResponse.ExternalError);
        }
    }
}
