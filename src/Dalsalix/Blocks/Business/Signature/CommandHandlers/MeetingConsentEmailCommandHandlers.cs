/*
 * Validates the size of a meeting consent email request and sends the email through a
 * purpose-specific strategy. The attendee count is checked against the configured "MaxMailCount"
 * limit. When the count is within range, the strategy picked for the command's purpose sends the
 * mail, and its status code decides between success and an InternalServerError response. A count
 * outside the range returns NotAcceptable without sending anything. The synchronous Handle blocks
 * on HandleAsync.
 */
using Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Services.MeetingConsent;
using Dalsalix.Blocks.Business.Signature.Services.Commands;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

using FluentValidation;

using DalsalixBlocks.Genesis.Framework.Infrastructure;

using System;
using System.Net;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.CommandHandlers
{
    public class MeetingConsentEmailCommandHandlers : ICommandHandler<MeetingConsentEmailCommand, CommandResponse>
    {
        private readonly EmailTempleteStrategy _emailTempleteStrategy;
        private readonly IServiceClient _serviceClient;
        private readonly ILogger<MeetingConsentEmailCommandHandlers> _logger;
        /// <summary>
        /// Kept as the raw configuration string and parsed on every request, so a missing or
        /// non-numeric setting makes int.Parse throw during HandleAsync.
        /// </summary>
        private readonly string _maxMailCount;


        public MeetingConsentEmailCommandHandlers(EmailTempleteStrategy emailTempleteStrategy, IServiceClient serviceClient, ILogger<MeetingConsentEmailCommandHandlers> logger, IConfiguration configuration)
        {
            _emailTempleteStrategy = emailTempleteStrategy;
            _serviceClient = serviceClient;
            _logger = logger;
            _maxMailCount = configuration["MaxMailCount"];

        }
        public CommandResponse Handle(MeetingConsentEmailCommand command)
        {
            return HandleAsync(command).Result;
        }

        public Task<CommandResponse> HandleAsync(MeetingConsentEmailCommand command)
        {
            CommandResponse response = new CommandResponse();

            // The range is 1 to the configured limit: with "10", an empty attendee list or 11
            // attendees goes to the NotAcceptable branch.
            if (command.Attendees.Count > 0 && command.Attendees.Count <= int.Parse(_maxMailCount))
            {
                var result = _emailTempleteStrategy.SendEMiaEmailByPurpose(command.Purpose).SendMailByPurpose(command);
                // Reading Result blocks until the strategy's send finishes; a status code of 0
                // counts as success and any other value becomes a mail error.
                if (result.Result.StatusCode == 0)
                    _logger.LogInformation("*********** Mail has been successfully sent *********");
                else
                {
                    _logger.LogError("Mail sending failed with status {StatusCode}", result.Result.StatusCode);
                    response.SetError("Mail", "Mail could not be sent");
                    response.HttpStatusCode = HttpStatusCode.InternalServerError;
                }
            }
            else
            {
                _logger.LogInformation("Maximum number of emails are accept 10");
                const string key = "Maximum number of emails are accept  10";

                response.SetError("Validation", key);
                response.HttpStatusCode = HttpStatusCode.NotAcceptable;
                return Task.FromResult(response);
            }

            return Task.FromResult(response);
        }
    }
}
