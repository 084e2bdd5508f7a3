/*
 * Sends meeting emails through a mail service, one enqueue request per attendee. A strategy picks
 * the sender from a purpose string. Both senders fill subject and body placeholders from the
 * command and the current user's display name. They post to the mail service's EnqueueMail
 * endpoint with the caller's bearer token and log each request accepted without errors. The
 * returned response is a fresh CommandResponse, whatever the individual send results were.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Genesis.Framework.Repositories;
#pragma warning disable CS8604

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Services.MeetingConsent
{
    /// <summary>
    /// Chooses which ISendEmailByPurpose implementation handles a given purpose. Both candidates
    /// are injected, so no sender is created per call.
    /// </summary>
    public class EmailTempleteStrategy
    {
        private readonly SendEmailForEventICSService _emailForEventIcsService;
        private readonly SendEmailForNotifyRemovedGuestFromActivityService _emailForNotifyRemovedGuestService;

        public EmailTempleteStrategy(
            SendEmailForEventICSService emailForEventIcsService, 
            SendEmailForNotifyRemovedGuestFromActivityService emailForNotifyRemovedGuestService)
        {
            _emailForEventIcsService = emailForEventIcsService;
            _emailForNotifyRemovedGuestService = emailForNotifyRemovedGuestService;
        }
        
        public ISendEmailByPurpose SendEMiaEmailByPurpose(string purpose)
        {
            // The comparison is exact and case-sensitive. "EventICS" selects the ICS sender, while
            // any other value, including "eventics" or null, falls through to the removed-guest
            // sender.
            if (purpose == "EventICS") return _emailForEventIcsService;
            else
            {
                return _emailForNotifyRemovedGuestService;
            }
        }
    }
    
    /// <summary>
    /// Sends the invitation email that carries the meeting link and per-attendee Yes, No and Maybe
    /// response URLs.
    /// </summary>
    public class SendEmailForEventICSService: ISendEmailByPurpose
    {
        private readonly IServiceClient _httpWebClient;
        private readonly IAppSettings _appSettings;
        /// <summary>
        /// Read from configuration key "MailServiceBaseUrl_Version". It is passed as the version
        /// segment of each mail-service call.
        /// </summary>
        private readonly string _mailServiceVersion;
        private readonly string _maxMailCount;
        private readonly ILogger<SendEmailForEventICSService> _logger;
        private readonly ISecurityContextProvider securityContextProvider;

        public SendEmailForEventICSService(
            IServiceClient httpWebClient,
            IAppSettings appSettings,
            ISecurityContextProvider securityContextProvider,
            ILogger<SendEmailForEventICSService> log, IConfiguration configuration)
        {
            _httpWebClient = httpWebClient;
            _appSettings = appSettings;
            _logger = log;
            _mailServiceVersion = configuration["MailServiceBaseUrl_Version"];
            _maxMailCount = configuration["MaxMailCount"];
            this.securityContextProvider = securityContextProvider;
        }

        /// <summary>
        ///     Send email to partipents with a meeting calender(ICS) file
        /// </summary>
        /// <param name="command">command will have all necessery data privided by user</param>
        /// <returns>CommandResponse</returns>
        public async Task<CommandResponse> SendMailByPurpose(MeetingConsentEmailCommand command)
        {
            // Read once per call to supply SenderName for every attendee's email.
            var securityContext = securityContextProvider.GetSecurityContext();
            // Nothing is written into this response. Per-attendee outcomes appear only in the
            // success log.
            var response = new CommandResponse();
            // Each attendee gets a separate request, so the response URLs and the recipient key
            // differ per mail. An empty attendee list sends nothing and returns the empty
            // response.
            foreach (var attendee in command.Attendees)
            {
                string[] fileId = new string[0];
                // Both a null and an empty FileId leave FileIds as an empty array, so no blank id
                // is sent.
                if (!string.IsNullOrEmpty(command.FileId))
                {
                    fileId = new[] { command.FileId };
                }
                var templateName = command.Purpose;
                // This anonymous object is serialized as the request body. To and Cc are left
                // empty, and the recipient is identified through TemplateObjectKeys holding the
                // attendee's email. Subject and Body map placeholder names to values for the
                // template named by Purpose. Language defaults to "en-US" when the command gives
                // none.
                var emailPlaceholders = new
                {
                    To = new string[0], Cc = new string[0],
                    Subject = new Dictionary<string, string>
                    {
                        { "MeetingSubject", command.MeetingSubject },
                        { "StartTime", command.StartTime },
                        { "EndTime", command.EndTime },
                        { "TimeZone", command.TimeZone }
                    },
                    Body = new Dictionary<string, string>
                    {
                        { "MeetingDescription", command.MeetingDescription },
                        { "MeetingCategory", command.MeetingCatagory },
                        { "MeetingSubCategory", command.MeetingSubCatagory },
                        { "MeetingSubject", command.MeetingSubject },
                        { "MeetingLink", command.MeetingLink },
                        { "Creator", command.Creator },
                        { "Location", command.Location },
                        { "Guests", command.Guests },
                        { "StartTime", command.StartTime },
                        { "EndTime", command.EndTime },
                        { "Date", command.Date },
                        { "TimeZone", command.TimeZone },
                        { "YesUrl", attendee.YesUrl },
                        { "NoUrl", attendee.NoUrl },
                        { "MaybeUrl", attendee.MaybeUrl },
                        { "UserName", attendee.UserName },
                        { "SenderName", securityContext.DisplayName }
                    },
                    FileIds = fileId,
                    Language = command.Language ?? "en-US",
                    Purpose = templateName,
                    TemplateObjectKeys = new[] { attendee.Email }
                };

                // The bearer token is read from the security context again on each iteration and
                // forwarded with the request.
                var bearerToken = securityContextProvider.GetSecurityContext().OauthBearerToken;
                 // Enqueues the mail at the base URL from app settings, the configured version and
                 // the fixed EnqueueMail path. Each attendee's request is awaited before the next
                 // one is built.
                 var res = await _httpWebClient.SendToHttpAsync<CommandResponse>(HttpMethod.Post,
                    _appSettings.MailServiceBaseUrl,
                    _mailServiceVersion, "MailService/MailCommand/EnqueueMail",
                    emailPlaceholders, bearerToken);
                
                
                // The success log needs HTTP 200, a status code of 0 and no error messages. The
                // inner if is the outer if's only body. Any other outcome is passed over silently,
                // and the loop goes on to the next attendee.
                if (res.HttpStatusCode.Equals(200))
                  if (res.StatusCode.Equals(0) && !res.ErrorMessages.Any())
                  {
                      _logger.LogInformation("Mail has been successfully send to Email:" + attendee.Email +
                                             " with Url:" + res.RequestUri);
                  }
            }
            
            return response;
        }
    }

    /// <summary>
    /// Sends the notice to guests who were removed from an activity. Its flow mirrors the ICS
    /// sender, but the body has no MeetingLink and no Yes, No or Maybe URLs.
    /// </summary>
    public class SendEmailForNotifyRemovedGuestFromActivityService: ISendEmailByPurpose
    {
        private readonly IServiceClient _httpWebClient;
        private readonly IAppSettings _appSettings;
        private readonly string _mailServiceVersion;
        private readonly string _maxMailCount;
        private readonly ILogger<SendEmailForNotifyRemovedGuestFromActivityService> _logger;
        private readonly ISecurityContextProvider securityContextProvider;

        public SendEmailForNotifyRemovedGuestFromActivityService(
            IServiceClient httpWebClient,
            IAppSettings appSettings,
            ISecurityContextProvider securityContextProvider,
            ILogger<SendEmailForNotifyRemovedGuestFromActivityService> log, IConfiguration configuration)
        {
            _httpWebClient = httpWebClient;
            _appSettings = appSettings;
            _logger = log;
            _mailServiceVersion = configuration["MailServiceBaseUrl_Version"];
            _maxMailCount = configuration["MaxMailCount"];
            this.securityContextProvider = securityContextProvider;
        }

        /// <summary>
        ///     Send email to participants
        /// </summary>
        /// <param name="command">command will have all necessery data privided by user to send an email</param>
        public async Task<CommandResponse> SendMailByPurpose(MeetingConsentEmailCommand command)
        {
            var securityContext = securityContextProvider.GetSecurityContext();
            var response = new CommandResponse();
            foreach (var attendee in command.Attendees)
            {
                string[] fileId = new string[0];
                // Only null is treated as "no file" here. An empty FileId therefore becomes
                // FileIds = [""], where the ICS sender would send an empty array.
                if (command.FileId != null)
                {
                    fileId = new[] { command.FileId };
                }
                var templateName = command.Purpose;
                // Same request shape as the ICS sender, with To and Cc empty and the attendee's
                // email as the template key. The body carries only meeting details, UserName and
                // SenderName.
                var listOfEmails = new
                {
                    To = new string[0], Cc = new string[0],
                    Subject = new Dictionary<string, string>
                    {
                        { "MeetingSubject", command.MeetingSubject },
                        { "StartTime", command.StartTime },
                        { "EndTime", command.EndTime },
                        { "TimeZone", command.TimeZone }
                    },
                    Body = new Dictionary<string, string>
                    {
                        { "MeetingDescription", command.MeetingDescription },
                        { "MeetingCategory", command.MeetingCatagory },
                        { "MeetingSubCategory", command.MeetingSubCatagory },
                        { "MeetingSubject", command.MeetingSubject },
                        { "Creator", command.Creator },
                        { "Location", command.Location },
                        { "Guests", command.Guests },
                        { "StartTime", command.StartTime },
                        { "EndTime", command.EndTime },
                        { "Date", command.Date },
                        { "TimeZone", command.TimeZone },
                        { "UserName", attendee.UserName },
                        { "SenderName", securityContext.DisplayName }
                    },
                    FileIds = fileId,
                    Language = command.Language ?? "en-US",
                    Purpose = templateName,
                    TemplateObjectKeys = new[] { attendee.Email }
                };

                var bearerToken = securityContextProvider.GetSecurityContext().OauthBearerToken;
                 // Posts to the same EnqueueMail endpoint as the ICS sender, one awaited request
                 // per attendee.
                 var res = await _httpWebClient.SendToHttpAsync<CommandResponse>(HttpMethod.Post,
                    _appSettings.MailServiceBaseUrl,
                    _mailServiceVersion, "MailService/MailCommand/EnqueueMail",
                    listOfEmails, bearerToken);
                
                
                // The log is written only for HTTP 200 with status code 0 and no error messages.
                // Failures are not logged and do not stop the loop.
                if (res.HttpStatusCode.Equals(200))
                  if (res.StatusCode.Equals(0) && !res.ErrorMessages.Any())
                  {
                      _logger.LogInformation("Mail has been successfully send to Email:" + attendee.Email +
                                             " with Url:" + res.RequestUri);
                  }
            }
            
            // Returned unchanged, whether or not any mail was enqueued.
            return response;
        }
    }
    
    
}
