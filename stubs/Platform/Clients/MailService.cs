// Stand-in for the maker's mail service client library (DalsalixBlocks.MailService): written from the callers in src/.
using System.Net;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.MailService.Services.Commands;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace DalsalixBlocks.MailService.Services.Commands
{
    public class SendMailToEmailCommand
    {
        public string[] To { get; set; }
        public string[] Cc { get; set; }
        public string[] Bcc { get; set; }
        public string[] ReplyTo { get; set; }
        public IEnumerable<string> Attachments { get; set; }
        public string Language { get; set; }
        /// <summary>
        /// The mail template name.
        /// </summary>
        public string Purpose { get; set; }
        public Dictionary<string, string> DataContext { get; set; }
        public Dictionary<string, string> Subject { get; set; }
    }
}

namespace DalsalixBlocks.MailService.Driver
{
    public interface IMailServiceClient
    {
        Task<CommandResponse> EnqueueMail(SendMailToEmailCommand command, string accessToken);
    }

    /// <summary>
    /// Plain stand-in for the mail service: logs the mail it would enqueue and answers accepted.
    /// </summary>
    public class MailServiceClient : IMailServiceClient
    {
        private readonly ILogger<MailServiceClient> _logger;

        public MailServiceClient(ILogger<MailServiceClient> logger)
        {
            _logger = logger;
        }

        public Task<CommandResponse> EnqueueMail(SendMailToEmailCommand command, string accessToken)
        {
            _logger.LogInformation("Mail EnqueueMail: {Command}", JsonConvert.SerializeObject(command));
            return Task.FromResult(new CommandResponse { HttpStatusCode = HttpStatusCode.OK });
        }
    }
}
