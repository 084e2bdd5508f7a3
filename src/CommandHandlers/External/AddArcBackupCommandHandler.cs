/*
 * Reports an ARC database backup result by email. HandleAsync builds a one-line status text that
 * names the environment from configuration and says Success only when the command password equals
 * the Password constant. It then obtains one tenant-admin token for ARC_TENANTID and sends the
 * text through the ARC_Database_Backup template to every address in UserEmails. A failed send is
 * logged and the loop moves on, and the status text is returned in ExternalError whatever the
 * outcome.
 */
using FluentValidation;
using Microsoft.Extensions.Logging;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Newtonsoft.Json;
using Microsoft.Extensions.Configuration;
using Dalsalix.Blocks.Business.Signature.Services.EmailSenderService;
using System.Text.Json.Nodes;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.External
{
    public class AddArcBackupCommandHandler : ICommandHandler<AddArcBackupCommand, CommandResponse>
    {
        private readonly ILogger<AddArcBackupCommandHandler> _logger;
        private readonly IExternalRepository _repository;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly IEmailService _emailService;
        private readonly AccessTokenProvider _accessTokenProvider;
        private readonly IConfiguration _configuration;

        /// <summary>
        /// Each command sends one email to each of these addresses, in list order.
        /// </summary>
        List<string> UserEmails = new List<string>() { "backup-team@mail.example", "operator.one@mail.example", "operator.two@mail.example", "operator.three@mail.example", "operator.four@mail.example" };
        const string Password = "<backup-password>";
        const string TemplateName = "ARC_Database_Backup";
        const string ARC_TENANTID = "874A6A2B-F0F5-43EB-A458-47C2C1A21231";

        public AddArcBackupCommandHandler(ILogger<AddArcBackupCommandHandler> logger,
            IExternalRepository repository,
            ISecurityContextProvider securityContextProvider,
            IEmailService emailService,
            AccessTokenProvider accessTokenProvider,
            IConfiguration configuration
            )
        {
            _logger = logger; _repository = repository; _securityContextProvider = securityContextProvider;
            _emailService = emailService;
            _accessTokenProvider = accessTokenProvider;
            _configuration = configuration;
        }

        public CommandResponse Handle(AddArcBackupCommand command)
        {
            return HandleAsync(command).Result;
        }
        public async Task<CommandResponse> HandleAsync(AddArcBackupCommand command)
        {
            _logger.LogInformation($"{MethodBase.GetCurrentMethod()?.DeclaringType?.FullName} - {MethodBase.GetCurrentMethod()?.Name} - Time {DateTime.Now}");
            // With Environment set to "Staging" and a matching password, this gives "ARC DB Backup
            // for Staging Environment was Success"; a missing Environment key leaves an empty gap,
            // since a null string concatenates as an empty one.
            var response = "ARC DB Backup for " + _configuration["Environment"] + " Environment was " + (command.Password.Equals(Password) ? "Success" : "Fail");
            _logger.LogInformation(response);
            var securityContext = _securityContextProvider.GetSecurityContext();
            // One token is created up front and reused for every send in the loop.
            var token = await _accessTokenProvider.CreateForTenantAdminAsync(ARC_TENANTID);
            foreach (var userEmail in UserEmails)
            {
                var isEmailSent = await _emailService.SendAsync(new EmailPayload()
                {
                    To = userEmail,
                    DataContext = new Dictionary<string, string>() { { "resulting_text", response } },
                    Language = "en-US",
                    TemplateName = TemplateName
                }, token);
                // A failed send neither stops the loop nor changes the returned response; it only
                // leaves an error log naming the address.
                if (!isEmailSent)
                {
                    _logger.LogError("SendEmail: {Message}", "Error in sending email to: " + userEmail);
                }
            }
            // ExternalError carries the status text for both Success and Fail.
            return new CommandResponse() { ExternalError = response };
        }
    }
}
