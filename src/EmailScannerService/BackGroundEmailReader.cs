/*
 * Hosted background service that holds what is needed to read unread mail from one IMAP account.
 * The constructor reads the polling interval and a single MailDeliveryAgentConfiguration from
 * settings; helper methods connect the shared IMAP client, yield unread messages lazily until
 * cancellation, pause between iterations and log each message header. StopAsync cancels the
 * service's own token source and then awaits the iteration runner task if one was assigned.
 * EmailMessegeDetails is the per-message value type, with an emptiness check and a text dump for
 * logging.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices;
using Dalsalix.Blocks.Business.Signature.Services.DTO;
using Dalsalix.Blocks.Business.Signature.Services.EmailSenderService;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Genesis.Framework.Utilities;

namespace Dalsalix.Blocks.Business.Signature.Services.EmailScannerService
{
    public class EmailMailDeliveryAgent : BackgroundService
    {

        /// <summary>
        /// Interval in seconds, parsed once at construction and converted to milliseconds only when
        /// waiting.
        /// </summary>
        private readonly int pollingFreqInSec;
        private readonly IImapClient imapClient;
        private readonly ILogger<EmailMailDeliveryAgent> logger;
        /// <summary>
        /// Created and owned by this service and cancelled only in StopAsync; it is separate from
        /// the host's stoppingToken.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly List<MailDeliveryAgentConfiguration> _mailDeliveryAgentConfigurations;

        private readonly IArcBusinessRepository _arcBusinessRepository;
        private readonly string _sendingQueName;
        private readonly IServiceClient _serviceClient;
        /// <summary>
        /// Stays null until a runner is assigned; StopAsync awaits it only when set.
        /// </summary>
        private Task emailReaderIterationRunnerTask;

        public EmailMailDeliveryAgent(
            IImapClient imapClient,
            IConfiguration configuration,
            ILogger<EmailMailDeliveryAgent> logger,
            IServiceClient serviceClient,
            IArcBusinessRepository arcBusinessRepository
            )
        {
            _serviceClient = serviceClient;
            _arcBusinessRepository = arcBusinessRepository;
            this.logger = logger;
            this.imapClient = imapClient;

            cancellationTokenSource = new CancellationTokenSource();
            // int.Parse throws when PollingFreqInSec is missing or not a whole number, so bad
            // configuration fails construction rather than the first wait.
            pollingFreqInSec = int.Parse(configuration["PollingFreqInSec"]);

            _sendingQueName = configuration.GetSection("ApiConfiguration:SendingQueName").Value;

            // The list holds exactly one account configuration built from ApiConfiguration keys;
            // Convert.ToInt32 yields 0 for a missing port and throws on non-numeric text.
            _mailDeliveryAgentConfigurations = new List<MailDeliveryAgentConfiguration>()
            {
                    new MailDeliveryAgentConfiguration {
                    EmailDomain = configuration.GetSection("ApiConfiguration:EmailDomain").Value,
                    ImapAccount =  configuration.GetSection("ApiConfiguration:ImapAccount").Value,
                    ImapAccountPassword =  configuration.GetSection("ApiConfiguration:ImapAccountPassword").Value,
                    ImapHost = configuration.GetSection("ApiConfiguration:ImapHost").Value,
                    ImapPort = Convert.ToInt32(configuration.GetSection("ApiConfiguration:ImapPort").Value)

            }
            };
        }

        private async Task WaitForTheNextIterationAsync(CancellationToken cancellationToken)
        {
            // Returns at once when cancellation is already requested; if it is requested during
            // the delay, Task.Delay throws TaskCanceledException to the caller instead of
            // returning normally.
            if (cancellationToken.IsCancellationRequested) return;
            logger.LogInformation($"Waiting for {pollingFreqInSec} second(s) to start the next IMAP read iteration.");
            // For example, PollingFreqInSec of 30 gives a delay of 30000 milliseconds.
            await Task.Delay(pollingFreqInSec * 1000, cancellationToken);
        }

        private async Task<bool> ConfigureImapClient(MailDeliveryAgentConfiguration mailDeliveryAgentConfiguration)
        {
            logger.LogInformation("Opening IMAP box for host " + mailDeliveryAgentConfiguration.ImapHost + " ");

            // Connect reports success as a bool; on false the client is disconnected before false
            // is returned, so callers should skip reading for that iteration.
            if (!imapClient.Connect(mailDeliveryAgentConfiguration.ImapHost, mailDeliveryAgentConfiguration.ImapPort,
                                   mailDeliveryAgentConfiguration.ImapAccount, mailDeliveryAgentConfiguration.ImapAccountPassword))
            {
                logger.LogError("Error in opening IMAP connection or initializing the IMAP client");
                await imapClient.DisconnectAsync();
                return false;
            }
            logger.LogInformation($"Imap server connected on - {DateTime.UtcNow}");
            return true;
        }

        private IEnumerable<EmailMessegeDetails> GetUnreadMessage(MailDeliveryAgentConfiguration mailDeliveryAgentConfiguration,
    CancellationToken cancellationToken)
        {
            // As an iterator method, GetUnreadMessages is not called until the caller starts
            // enumerating.
            IEnumerable<EmailMessegeDetails> missingMessageIds = imapClient.GetUnreadMessages();

            foreach (var missingMessageId in missingMessageIds)
            {

                // Cancellation is checked before each yield, so a stop request ends the sequence
                // early and the remaining unread messages are left unyielded.
                if (cancellationToken.IsCancellationRequested)
                {
                    logger.LogInformation("Exiting fetch and process iteration loop since ServiceTerminationRequested");
                    break;
                }

                yield return missingMessageId;
            }
        }

        private void ReadAndDeliverMail(EmailMessegeDetails emailMessegeDetails)
        {
            // Exceptions are logged and swallowed so one bad message does not stop the caller from
            // handling the rest.
            try
            {
                logger.LogInformation("Processing Email Header:\r\n" + emailMessegeDetails.PrintDetail());

                var testcontent = new List<string>();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
            }

        }


        public override async Task StopAsync(CancellationToken cancellationToken)
        {
            // Cancels first so the running iteration can see the request, then waits for it to
            // finish before the stop completes.
            cancellationTokenSource.Cancel();
            if (emailReaderIterationRunnerTask != null)
                await emailReaderIterationRunnerTask;
        }

        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Read-only message snapshot: properties are set only through the constructor, although the
    /// address arrays themselves remain mutable.
    /// </summary>
    public struct EmailMessegeDetails
    {
        public EmailMessegeDetails(int emailIndex, string emailId, string[] toAddresses, string[] ccAddresses, string[] bccAddresses,
                                string fromAddress, string subject, string body, uint size)
        {
            To = toAddresses;
            CC = ccAddresses;
            BCC = bccAddresses;
            EmailIndex = emailIndex;
            EmailId = emailId;
            Subject = subject;
            Body = body;
            FromAddress = fromAddress;
            Size = size;
        }

        public int EmailIndex { get; private set; }

        public string EmailId { get; private set; }

        public string[] To { get; private set; }

        public string[] CC { get; private set; }

        public string[] BCC { get; private set; }

        public string FromAddress { get; private set; }

        public string Subject { get; private set; }

        public string Body { get; private set; }

        public uint Size { get; private set; }

        /// <summary>
        /// True when any of EmailId, Subject or FromAddress is null, empty or whitespace; body and
        /// recipients are not checked, so a message with Subject "   " counts as empty even with a
        /// body.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return string.IsNullOrWhiteSpace(EmailId) ||
                    string.IsNullOrWhiteSpace(Subject) ||
                    string.IsNullOrWhiteSpace(FromAddress);
            }
        }
        /// <summary>
        /// Builds one line per field with CRLF endings, writing recipients joined by "; " and the
        /// full body; Size is left out. To, CC and BCC must be non-null, since string.Join throws
        /// on a null array, as in a default-constructed struct.
        /// </summary>
        public string PrintDetail()
        {
            var stringBuilder = new System.Text.StringBuilder();
            stringBuilder.AppendFormat("EmailIndex: {0}\r\n", EmailIndex);
            stringBuilder.AppendFormat("EmailId: {0}\r\n", EmailId);
            stringBuilder.AppendFormat("To: {0}\r\n", string.Join("; ", To));
            stringBuilder.AppendFormat("CC: {0}\r\n", string.Join("; ", CC));
            stringBuilder.AppendFormat("BCC: {0}\r\n", string.Join("; ", BCC));
            stringBuilder.AppendFormat("FromAddress: {0}\r\n", FromAddress);
            stringBuilder.AppendFormat("Subject: {0}\r\n", Subject);
            stringBuilder.AppendFormat("Body: {0}\r\n", Body);
            return stringBuilder.ToString();
        }
    }
}
