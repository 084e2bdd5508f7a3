/*
 * Accepts an account deletion request and schedules the actual deletion for later. HandleAsync
 * validates the command, reads the customer's waiting time from the microservices config, and asks
 * the business repository to record a deletion request, which returns the deletion time. It then
 * turns that time plus two minutes into a cron expression and wraps a
 * DeleteAccountOffloadedCommand in a job payload. It sends a save event for that job to the
 * scheduler queue, emails the user and disables the account. The public virtual helpers run in
 * that order, and each one reads the current security context on its own.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Schedule;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Schedule;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;
using Dalsalix.Blocks.Business.Signature.Services.EmailSenderService;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.JobHandlers.Contracts;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Arc.Entities.ArcScheduler;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Genesis.Framework.PDS.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.UAM
{
    public class DeleteAccountCommandHandler : ICommandHandler<DeleteAccountCommand, CommandResponse>
    {
        /// <summary>
        /// Default waiting period used when no config value is found: 7 days × 24 hours × 60
        /// minutes = 10080.
        /// </summary>
        private const int SevenDaysInMinutes = 10080;
        private readonly ILogger<DeleteAccountCommandHandler> _logger;
        private readonly IArcBusinessRepository _businessRepository;
        private readonly IRequestRepository _requestRepository;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly IServiceClient _serviceClient;
        private readonly IEmailService _emailService;
        private readonly AccessTokenProvider _accessTokenProvider;
        private readonly IValidationHelper _validationHelper;
        public DeleteAccountCommandHandler(
            ILogger<DeleteAccountCommandHandler> logger,
            IArcBusinessRepository businessRepository,
            IRequestRepository requestRepository,
            ISecurityContextProvider securityContextProvider,
            IServiceClient serviceClient,
            IEmailService emailService,
            AccessTokenProvider accessTokenProvider,
            IValidationHelper validationHelper)
        {
            _validationHelper = validationHelper;
            _logger = logger;
            _businessRepository = businessRepository;
            _requestRepository = requestRepository;
            _securityContextProvider = securityContextProvider;
            _serviceClient = serviceClient;
            _emailService = emailService;
            _accessTokenProvider = accessTokenProvider;
        }

        public CommandResponse Handle(DeleteAccountCommand command)
        {
            return HandleAsync(command).Result;
        }

        public async Task<CommandResponse> HandleAsync(DeleteAccountCommand command)
        {
            _logger.LogInformation("DeleteAccountCommandHandler... HandleAsync... entered");
            var validationResult = await _validationHelper.Validate(command);
            // Validation failures return before anything is created. After this, the waiting time
            // falls back to SevenDaysInMinutes when the config or its DeletionWaitingTimeInMins is
            // null.
            if (!validationResult.IsValid)
                return new CommandResponse(validationResult);

            // get deletion waiting time configured for this customer
            var microservicesConfig = await _requestRepository.GetMicroservicesConfig();

            //create account deletion request
            var response = await _businessRepository.CreateAccountDeletionRequest(new DeleteAccountDto()
            {
                UserId = command.UserId,
                DeletionWaitingTimeInMins = microservicesConfig?.DeletionWaitingTimeInMins ?? SevenDaysInMinutes
            });

            // if account deletion request is not successful return response
            if (!response.Errors.IsValid)
            {
                // When the repository reports errors, nothing is scheduled, emailed or disabled,
                // and its response is returned as is.
                return response;
            }

            // calculate the time to delete the account. adding a buffer time of two minnutes
            var deletionTime = response.DeletionTime.AddMinutes(2);

            // create cron expression
            var cronExp = CreateCronExpression(deletionTime);

            // deleteaccountofflodecommand payload for the worker
            var deleteAccountCommandWorker = PrepareDeleteAccountCommandForWorker(command, response);

            // add command to the schedule service
            AddToSchedule(cronExp, deleteAccountCommandWorker);

            // notify user about aaccount deletion
            var emailSent = await SendEmail(deletionTime, command.UserId);

            // disable the user for deletion
            var isUserDisabled = await _requestRepository.DisableUserForDeletion(command.UserId);

            // The email and disable results are only logged; a false from either one leaves the
            // returned response unchanged.
            _logger.LogInformation("Deletion mail sent: {MailSent}, User disabled: {UserStatus}", emailSent, isUserDisabled);
            _logger.LogInformation("DeleteAccountCommandHandler... HandleAsync... finished");

            return response;
        }

        /// <summary>
        /// Builds the worker's payload. RequestedBy is the caller from the current context, which
        /// can differ from UserId, the account being deleted. DeletionTime is the repository's time
        /// without the two-minute buffer.
        /// </summary>
        public virtual DeleteAccountOffloadedCommand PrepareDeleteAccountCommandForWorker(DeleteAccountCommand command,
            DeleteAccountResponse response)
        {
            return new DeleteAccountOffloadedCommand()
            {
                UserId = command.UserId,
                DeletionRequestId = response.DeletionRequestId,
                RequestedBy = _securityContextProvider.GetSecurityContext().UserId,
                DeletionTime = response.DeletionTime
            };
        }

        /// <summary>
        /// Builds a five-field cron expression "minute hour day month *" from the given time, with
        /// day-of-week left open. For example, 14:05 on day 9 of month 3 gives "5 14 9 3 *". No
        /// year is encoded, so the expression matches again at that moment every year. After a
        /// successful run, later runs find no request in Requested status and return false.
        /// </summary>
        public virtual string CreateCronExpression(DateTime deletionTime)
        {
            // create cron expression
            var day = deletionTime.Day;
            var month = deletionTime.Month;
            var minute = deletionTime.Minute;
            var hour = deletionTime.Hour;

            return $"{minute} {hour} {day} {month} *";
        }

        /// <summary>
        /// Serializes the payload into a JobPayload tagged with the account-deletion process name,
        /// then serializes that again into the Schedule. The worker payload therefore arrives as a
        /// JSON string nested inside JSON. The schedule targets SignatureBusinessQueue and
        /// impersonates the current user with all of that user's roles.
        /// </summary>
        public virtual void AddToSchedule(string expression, object paylaod)
        {
            var jobData = new ScheduleEventCommandHandler.JobPayload
            {
                ProcessName = JobIdentifierCodes.AccountDeletionIdentifier,
                ProcessPayload = JsonConvert.SerializeObject(paylaod)
            };
            var securityContext = _securityContextProvider.GetSecurityContext();

            var scheduleEvent = new RegisterScheduleEvent()
            {
                CorrelationId = Guid.NewGuid().ToString(),
                ScheduleEventOperation = ScheduleEventOperation.Save,
                Schedule = new Dalsalix.Arc.Entities.ArcScheduler.Schedule
                {
                    ItemId = Guid.NewGuid().ToString(),
                    TenantId = securityContext.TenantId,
                    Payload = JsonConvert.SerializeObject(jobData),
                    CronExpression = expression,
                    QueueName = "SignatureBusinessQueue",
                    ImpersonateBy = new ImpersonationUser
                    {
                        UserId = securityContext.UserId,
                        Roles = securityContext.Roles.ToList()
                    }
                }
            };

            // The return value of SendToQueue is discarded. The logged event carries the fresh
            // CorrelationId and schedule ItemId for tracing.
            _serviceClient.SendToQueue<bool>("ArcSchedulerQueue", scheduleEvent, securityContext);

            _logger.LogInformation("Saving deletion schedule... {ScheduleInfo}",
                JsonConvert.SerializeObject(scheduleEvent));
        }

        /// <summary>
        /// Loads the person for the user id and sends the NotifyAccountDeletion template in that
        /// person's language. deletionTime is the buffered time, formatted with the pattern "dddd,
        /// dd MMMM yyyy h:mm tt" (weekday, day, month name, year, 12-hour time), and " (UTC)" is
        /// appended as literal text.
        /// </summary>
        public virtual async Task<bool> SendEmail(DateTime deletionTime, string userId)
        {
            var user = await _requestRepository.GetPersonByUserId(userId);
            var template = "NotifyAccountDeletion";

            // contextual data to replace email template variables
            var dataCtx = new Dictionary<string, string>()
            {
                { "accountEmail", user.Email },
                { "deletionTime", deletionTime.ToString("dddd, dd MMMM yyyy h:mm tt") + " (UTC)" },
                { "supportEmail", "support@helpdesk.example" }
            };

            var contextInfo = _securityContextProvider.GetSecurityContext();

            // The email call is authorized with a token built from the current context, not from
            // the person looked up above.
            var token = await GetAccessTokenForEmail(contextInfo);

            var emailPayload = new EmailPayload
            {
                To = user.Email,
                DataContext = dataCtx,
                Language = user.Language,
                TemplateName = template
            };

            return await _emailService.SendAsync(emailPayload, token);
        }

        /// <summary>
        /// Creates a user access token through the access token provider from the current context's
        /// TenantId and Roles.
        /// </summary>
        public virtual async Task<string> GetAccessTokenForEmail(SecurityContext securityContext)
        {
            return await _accessTokenProvider.CreateForUserAsync(TokenInfo.CreateForUser(securityContext.TenantId,
                securityContext.TenantId,
                securityContext.Roles));
        }
    }
}
