/*
 * Sends a templated email through the mail service: EmailService copies an EmailPayload into a
 * SendMailToEmailCommand, enqueues it with the caller's access token and reports whether the
 * service accepted it.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Genesis.Framework.PDS.Entity;
using DalsalixBlocks.Genesis.Framework.Repositories.RepositoryResultModel;
using DalsalixBlocks.MailService.Driver;
using DalsalixBlocks.MailService.Services.Commands;
using DalsalixBlocks.URLShortener.Driver;
using DalsalixBlocks.URLShortener.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.EmailSenderService
{
    public class EmailService : IEmailService
    {
        private readonly ILogger<EmailService> logger;
        private readonly IMailServiceClient mailServiceClient;
        private readonly ISecurityContextProvider securityContextProvider;
        public EmailService(ILogger<EmailService> logger, IMailServiceClient mailServiceClient, ISecurityContextProvider securityContextProvider)
        {
            this.logger = logger;
            this.mailServiceClient = mailServiceClient;

            this.securityContextProvider = securityContextProvider;
        }
        public async Task<bool> SendAsync(EmailPayload emailPayload, string accessToken)
        {
            // The single To address becomes a one-element array, and TemplateName is sent as the
            // command's Purpose; Cc, Bcc, attachments and reply-to are passed through unchanged.
            var sendMailCommand = new SendMailToEmailCommand
            {
                Attachments = emailPayload.Attachments,
                Bcc = emailPayload.Bcc,
                Cc = emailPayload.Cc,
                ReplyTo = emailPayload.ReplyTo,
                Language = emailPayload.Language,
                Purpose = emailPayload.TemplateName,
                To = new string[] { emailPayload.To },
                DataContext = emailPayload.DataContext,
                Subject = emailPayload.Subject
            };

            var sendMailCommandResponse = await mailServiceClient.EnqueueMail(sendMailCommand, accessToken);
            // Accepted only with HTTP 200, StatusCode 0, no error messages and a blank external
            // error; anything else is logged with the recipient and returned as false, without
            // throwing.
            var isSuccessful = sendMailCommandResponse.HttpStatusCode == HttpStatusCode.OK
                   && (sendMailCommandResponse.StatusCode == 0 && !sendMailCommandResponse.ErrorMessages.Any())
                     && (string.IsNullOrWhiteSpace(sendMailCommandResponse.ExternalError));

            if (!isSuccessful)
                logger.LogError("Error sending mail to : "+ emailPayload.To);
            return isSuccessful;
        }
    }
}
