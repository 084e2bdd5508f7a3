/*
 * Sends marketplace discount emails to a person and plans the reminders that follow. For a
 * FreeAppEvent, ProcessFreeAppDiscount runs the first-try offer and then the ten-day reminder.
 * Each finds a discount that is valid now, builds a signup link (shortened when it can be), and
 * sends the first email through the SendDiscountEmailCommand handler. It then queues scheduler
 * jobs that carry the same command for later days. IsDiscountAvailed, GetDiscountState, SendEmail
 * and RemoveRanSchedule cover a later send: check the discount, move the journey to its next
 * state, send that state's template and delete a schedule.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using MongoDB.Driver;
using Dalsalix.Arc.Entities.ArcScheduler;
using Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Schedule;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Entities.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.EmailSenderService;
using Dalsalix.Blocks.Business.Signature.Services.Events;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices.Marketplace.Discount.Contracts;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Utilities.Marketplace;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.URLShortener.Commands;
using DalsalixBlocks.URLShortener.Driver;
using System.Linq.Expressions;

namespace Dalsalix.Blocks.Business.Signature.Services.HelperServices.Marketplace.Discount
{
    public class DiscountHelper : IDiscountHelper
    {
        /// <summary>
        /// The log category is SendDiscountEmailCommandHandler, so entries from this class appear
        /// under that handler's name.
        /// </summary>
        private readonly ILogger<SendDiscountEmailCommandHandler> _logger;
        private readonly IDiscountFactory _discountFactory;
        private readonly IRepository _repository;
        private readonly IRequestRepository _requestRepository;
        private readonly ISecurityContextProvider _securityProvider;
        private readonly IEmailService _emailService;
        private readonly IServiceClient _serviceClient;
        /// <summary>
        /// Used in SendDiscountEmail to resolve the SendDiscountEmailCommand handler at the moment
        /// an email is sent.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        private readonly IConfiguration _configuration;
        private readonly IUrlShortenerClient _urlShortnerClient;
        private readonly AccessTokenProvider _accessTokenProvider;

        public DiscountHelper(ILogger<SendDiscountEmailCommandHandler> logger, IDiscountFactory discountFactory, IRepository repository, IRequestRepository requestRepository, ISecurityContextProvider securityProvider, IEmailService emailService, IServiceClient serviceClient, IServiceProvider serviceProvider, IConfiguration configuration, IUrlShortenerClient uRLShortenerClient, AccessTokenProvider accessTokenProvider)
        {
            _logger = logger;
            _repository = repository;
            _discountFactory = discountFactory;
            _requestRepository = requestRepository;
            _securityProvider = securityProvider;
            _emailService = emailService;
            _serviceClient = serviceClient;
            _serviceProvider = serviceProvider;
            _configuration = configuration;
            _accessTokenProvider = accessTokenProvider;
            _urlShortnerClient = uRLShortenerClient;
        }

        /// <summary>
        /// Passes the person's ItemId to the provider; journey records are also looked up by this
        /// id in GetDiscountState.
        /// </summary>
        public async Task<bool> UpdateDiscountJourney(IDiscountProvider provider, string discountId, Person person, string currentState, string newState)
        {
            return await provider.UpdateDiscountJourney(discountId, person.ItemId, currentState, newState);
        }

        /// <summary>
        /// Returns (stateBefore, stateAfter). Both are END once the journey is over, and both are
        /// null when no activation time is due and unsent. Otherwise it returns the stored state
        /// and the next entry in States.
        /// </summary>
        public (string, string) GetDiscountState(Commands.Marketplace.SendDiscountEmailCommand command, Person person, bool discountAvailed)
        {
            var journeyStateData = _repository.GetItem<DiscountJourneyData>(x => x.PersonId == person.ItemId && x.DiscountId == command.DiscountId);

            // A record with no state yet counts as INITIAL, both for the END check and for the
            // first returned value.
            var currentState = journeyStateData.CurrentState ?? DiscountJourneyStates.INITIAL;

            if (currentState.Equals(DiscountJourneyStates.END))
            {
                return (DiscountJourneyStates.END, DiscountJourneyStates.END);
            }

            // An entry is due when its activation time has passed and its Sent flag is false; the
            // first due entry in list order is enough to move on.
            var remindAt = journeyStateData.StateActivationTimes.FirstOrDefault(x => DateTime.UtcNow >= x.ActivationDate && !x.Sent);
            if (remindAt is null)
            {
                return (null, null);
            }

            // The step reads the raw stored CurrentState. If it is null and not in States, IndexOf
            // gives -1 and index is 0, so the journey moves to the first listed state. If it is
            // 5_DAY_REMINDER in [INITIAL, 5_DAY_REMINDER, 10_DAY_REMINDER], index is 2 and the new
            // state is 10_DAY_REMINDER.
            var index = journeyStateData.States.IndexOf(journeyStateData.CurrentState) + 1;

            // Only the loaded object changes; nothing in this method stores the new state, while
            // UpdateDiscountJourney takes both states for that.
            journeyStateData.CurrentState = journeyStateData.States.ElementAt(index);

            _logger.LogInformation($"Discount: {command.DiscountId}, Availed: {discountAvailed}, CurrentState: {journeyStateData.CurrentState}");

            return (currentState, journeyStateData.CurrentState);
        }

        /// <summary>
        /// Returns what the matching provider's Validate reports for the discount; the provider is
        /// chosen by the discount's Identifier.
        /// </summary>
        public async Task<bool> IsDiscountAvailed(Commands.Marketplace.SendDiscountEmailCommand command)
        {
            var discount = _repository.GetItem<MarketplaceDiscount>(x => x.ItemId == command.DiscountId);

            // The parse result is not checked, so an Identifier that is not an enum name leaves
            // discountSource at the enum's default value.
            Enum.TryParse(discount.Identifier, out DiscountSourcesEnum discountSource);

            var discountProvider = _discountFactory.GetDiscountProvider(discountSource);

            var discountAvailed = await discountProvider.Validate(discount.ItemId);

            return discountAvailed;
        }

        /// <summary>
        /// Sends one templated email to the person and returns the email service's result; at END
        /// it returns false without sending.
        /// </summary>
        public async Task<bool> SendEmail(Commands.Marketplace.SendDiscountEmailCommand command, Person person, string state)
        {
            if (state.Equals(DiscountJourneyStates.END))
            {
                return false;
            }

            var securityContext = _securityProvider.GetSecurityContext();

            // The token is issued for the command's UserId but carries the tenant and roles of the
            // current security context.
            var token = await _accessTokenProvider.CreateForUserAsync(TokenInfo.CreateForUser(securityContext.TenantId, command.UserId, securityContext.Roles));
            // The template name is the base name plus the state: Esignature-Discount with
            // 5_DAY_REMINDER gives Esignature-Discount-5_DAY_REMINDER.
            var emailPayload = new EmailPayload
            {
                To = person.Email,
                DataContext = command.BodyDataContext,
                Subject = command.SubjectDataContext,
                Language = person.Language,
                TemplateName = command.EmailTemplate + "-" + state,
            };

            var response = await _emailService.SendAsync(emailPayload, token);

            return response;
        }

        public async Task<Person> GetCurrentPerson(string userId)
        {
            var person = await _requestRepository.GetPersonByUserId(userId);
            return person;
        }

        /// <summary>
        /// Null or empty ids return false and nothing is sent. Otherwise it queues a Delete and
        /// returns true as soon as the request is handed to ArcSchedulerQueue; the queue's answer
        /// is not checked.
        /// </summary>
        public Task<bool> RemoveRanSchedule(string scheduleId)
        {
            if (string.IsNullOrEmpty(scheduleId))
            {
                return Task.FromResult(false);
            }

            // Only ItemId is set on the Schedule, which names the job to delete; each request gets
            // a fresh CorrelationId.
            var request = new Commands.Schedule.RegisterScheduleEvent
            {
                Schedule = new Schedule
                {
                    ItemId = scheduleId
                },
                CorrelationId = Guid.NewGuid().ToString(),
                ScheduleEventOperation = Commands.Schedule.ScheduleEventOperation.Delete
            };

            _serviceClient.SendToQueue<bool>("ArcSchedulerQueue", request);

            return Task.FromResult(true);
        }

        /// <summary>
        /// Runs the first-try offer before the ten-day reminder, and an exception in the first
        /// skips the second. Returns false only on an exception; it returns true even when no
        /// discount exists or no email went out.
        /// </summary>
        public async Task<bool> ProcessFreeAppDiscount(FreeAppEvent @event)
        {
            try
            {
                await ProcessFirstTryDiscount(@event);
                await ProcessTenDaysReminder(@event);
            }
            catch (Exception exc)
            {
                _logger.LogError("Error message: {ErrorMessage}", exc.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Skips people who already have a journey record for this discount. Unlike the first-try
        /// path, it schedules the reminders whatever the send returned.
        /// </summary>
        private async Task<bool> ProcessTenDaysReminder(FreeAppEvent @event)
        {
            var discount = _repository.GetItem<MarketplaceDiscount>(x => x.Identifier == DiscountSourcesEnum.FREE_APP_TEN_DAYS_MAIL.ToString() &&
                                                                                                 x.ValidFrom <= DateTime.UtcNow && DateTime.UtcNow <= x.ValidUntil && (x.OrganizationId == @event.OrganizationId || x.OrganizationId == null));

            if (discount is null)
            {
                _logger.LogInformation($"++No discount found!!");
                return false;
            }

            // The person is found from the event's user, while the link, the email and the
            // schedules use the current security context's user.
            var person = await GetCurrentPerson(@event.UserId.ToString());
            var discountAvailed = await _repository.ExistsAsync<DiscountJourneyData>(x => x.DiscountId == discount.ItemId && x.PersonId == person.ItemId);

            if (discountAvailed)
            {
                return false;
            }

            var securityContext = _securityProvider.GetSecurityContext();

            var freeAppRedirectionUrl = await CreateShortUri(securityContext, discount);

            var subjectDataContext = new Dictionary<string, string>
             {
                 { "discountText", $"Try DALSALIX Signature for FREE" }
             };

            var emailTemplate = "Esignature-Ten-Days-Unused";

            var bodyDataContext = new Dictionary<string, string>
             {
                 { "userName", securityContext.DisplayName },
                 { "discountAmount", $"{discount.DiscountPercentage}%" },
                 { "discountText", "Sign Your Contracts" },
                 { "discountLink", freeAppRedirectionUrl }
             };

            await SendDiscountEmail(securityContext, discount, subjectDataContext, bodyDataContext, emailTemplate);

            await RemindAndAddSchedules(securityContext, discount, subjectDataContext, bodyDataContext, emailTemplate);

            return true;
        }

        /// <summary>
        /// Returns false only when no valid first-try discount exists; otherwise it returns true,
        /// even if the email failed.
        /// </summary>
        private async Task<bool> ProcessFirstTryDiscount(FreeAppEvent @event)
        {
            // A discount matches when its Identifier is this enum name, the current UTC time is
            // between ValidFrom and ValidUntil inclusive, and it belongs to the event's
            // organization or to none.
            var discount = _repository.GetItem<MarketplaceDiscount>(x => x.Identifier == DiscountSourcesEnum.FREE_APP_FIRST_TRY_DISCOUNT.ToString() &&
                    x.ValidFrom <= DateTime.UtcNow && DateTime.UtcNow <= x.ValidUntil && (x.OrganizationId == @event.OrganizationId || x.OrganizationId == null));

            if (discount is null)
            {
                _logger.LogInformation($"++No discount found!!");
                return false;
            }

            var securityContext = _securityProvider.GetSecurityContext();
            var freeAppRedirectionUrl = await CreateShortUri(securityContext, discount);

            var subjectDataContext = new Dictionary<string, string>
            {
                { "discountText", $"Enjoy {discount.DiscountPercentage}% Discount" }
            };

            var emailTemplate = "Esignature-Discount";

            var bodyDataContext = new Dictionary<string, string>
             {
                 { "userName", securityContext.DisplayName },
                 { "discountAmount", $"{discount.DiscountPercentage}%" },
                 { "discountText", $"Enjoy {discount.DiscountPercentage}% Discount" },
                 { "discountLink", freeAppRedirectionUrl }
             };

            var commandResponse = await SendDiscountEmail(securityContext, discount, subjectDataContext, bodyDataContext, emailTemplate);

            _logger.LogInformation($"++Response SendDiscountEmail: " + JsonConvert.SerializeObject(commandResponse));

            // Reminders are queued only when the handler reports no errors, so a failed first
            // email gets no follow-ups.
            if (commandResponse.Errors.IsValid)
            {
                _logger.LogInformation("++Discount email sent. Saving schedules...");
                await RemindAndAddSchedules(securityContext, discount, subjectDataContext, bodyDataContext, emailTemplate);
            }

            _logger.LogInformation("++Response: " + JsonConvert.SerializeObject(commandResponse, Formatting.Indented));

            return true;
        }

        /// <summary>
        /// Queues one scheduler Save for each entry in RemindAtDays, so an empty array queues
        /// nothing. Each job carries the same email command with InitialPromotion false and its own
        /// ScheduleId.
        /// </summary>
        private async Task RemindAndAddSchedules(SecurityContext securityContext, MarketplaceDiscount discount, Dictionary<string, string> subjectDataCtx, Dictionary<string, string> bodyDataCtx, string emailTemplate)
        {
            var emailCommand = await PrepareDiscountEmailPayload(securityContext, discount, false, subjectDataCtx, bodyDataCtx, emailTemplate);

            var remindAtDaysArr = discount.RemindAtDays;
            var now = DateTime.UtcNow;
            var hour = now.Hour;
            var minute = now.Minute;

            _logger.LogInformation($"++Total schedules to add for free_app reminder: {remindAtDaysArr.Length}");

            for (int i = 0; i < remindAtDaysArr.Length; i++)
            {
                // The cron expression fires at the current UTC minute and hour on the date N days
                // ahead. At 14:30 on 28 January with RemindAtDays [5, 10], it gives "30 14 2 2 *"
                // and "30 14 7 2 *".
                var day = DateTime.UtcNow.AddDays(remindAtDaysArr[i]).Day;
                var month = DateTime.UtcNow.AddDays(remindAtDaysArr[i]).Month;
                var cronExpression = $"{minute} {hour} {day} {month} *";
                var scheduleId = Guid.NewGuid().ToString();
                // The shared command is changed in place on each pass, and it is serialized right
                // after, so each job keeps its own ScheduleId, which equals the Schedule's ItemId.
                emailCommand.ScheduleId = scheduleId;
                emailCommand.ShouldOffload = true;

                var jobPayload = new ScheduleEventCommandHandler.JobPayload
                {
                    ProcessName = JobHandlers.Contracts.JobIdentifierCodes.DiscountEmailingProcess,
                    ProcessPayload = JsonConvert.SerializeObject(emailCommand)
                };

                // The job runs as the current user with their roles. It posts a JobPayload that
                // names DiscountEmailingProcess to the Signature.Business.Marketplace queue.
                var request = new Commands.Schedule.RegisterScheduleEvent
                {
                    Schedule = new Schedule
                    {
                        ItemId = scheduleId,
                        TenantId = securityContext.TenantId,
                        Payload = JsonConvert.SerializeObject(jobPayload),
                        CronExpression = cronExpression,
                        QueueName = "Signature.Business.Marketplace",
                        ImpersonateBy = new ImpersonationUser
                        {
                            UserId = securityContext.UserId,
                            Roles = securityContext.Roles.ToList()
                        },
                    },
                    CorrelationId = Guid.NewGuid().ToString(),
                    ScheduleEventOperation = Commands.Schedule.ScheduleEventOperation.Save
                };

                _serviceClient.SendToQueue<bool>("ArcSchedulerQueue", request);

                _logger.LogInformation($"Saving schedules... " + JsonConvert.SerializeObject(request));
            }
        }

        /// <summary>
        /// Sends the first email at once by running the SendDiscountEmailCommand handler in-process
        /// with InitialPromotion true, and returns its CommandResponse.
        /// </summary>
        private async Task<CommandResponse> SendDiscountEmail(SecurityContext securityContext, MarketplaceDiscount discount, Dictionary<string, string> subjectDataCtx, Dictionary<string, string> bodyDataCtx, string emailTemplate)
        {
            _logger.LogInformation($"++Preparing payload for SendDiscountMail");
            var emailCommand = await PrepareDiscountEmailPayload(securityContext, discount, true, subjectDataCtx, bodyDataCtx, emailTemplate);
            var commandResponse = await _serviceProvider.GetService<ICommandHandler<Commands.Marketplace.SendDiscountEmailCommand, CommandResponse>>().HandleAsync(emailCommand);
            return commandResponse;
        }

        /// <summary>
        /// Builds the command for both the immediate send and the scheduled jobs; UserId comes from
        /// the security context, and initalPromotion tells the first send from the reminders.
        /// </summary>
        private async Task<Commands.Marketplace.SendDiscountEmailCommand> PrepareDiscountEmailPayload(SecurityContext securityContext, MarketplaceDiscount discount, bool initalPromotion, Dictionary<string, string> subjectDataCtx, Dictionary<string, string> bodyDataCtx, string emailTemplate)
        {
            var emailCommand = new Commands.Marketplace.SendDiscountEmailCommand
            {
                DiscountId = discount.ItemId,
                UserId = securityContext.UserId,
                SubjectDataContext = subjectDataCtx,
                EmailTemplate = emailTemplate,
                BodyDataContext = bodyDataCtx,
                InitialPromotion = initalPromotion
            };
            return emailCommand;
        }

        /// <summary>
        /// Returns the short link only when the shortener fully succeeds, and the long signup link
        /// otherwise.
        /// </summary>
        private async Task<string> CreateShortUri(SecurityContext securityContext, MarketplaceDiscount discount)
        {
            var baseUrl = _configuration["ARC_Base_Url"];

            // The long link has the form {baseUrl}/signup?discountSource=<Identifier>, for example
            // discountSource=FREE_APP_TEN_DAYS_MAIL for the reminder discount.
            var freeAppRedirectionUrl = $"{baseUrl}/signup" +
                $"?discountSource={discount.Identifier}";

            var shortUrlGuid = Guid.NewGuid().ToString();

            var shortenUrls = new List<CreateShortUrlCommand>
            {
                new CreateShortUrlCommand
                {
                    ItemId = shortUrlGuid,
                    Uri = freeAppRedirectionUrl
                },
            }.AsEnumerable();

            var shortenResponse = await _urlShortnerClient.CreateShortUrl(shortenUrls, securityContext.OauthBearerToken);

            var redirectionUrl = freeAppRedirectionUrl;

            // Success needs HTTP 200, StatusCode 0, no error messages and no external error. The
            // link then becomes {baseUrl}/{UrlShortnerServiceVersion}/{guid}, where guid is the
            // ItemId the long URL was registered under.
            if (shortenResponse.HttpStatusCode == System.Net.HttpStatusCode.OK
                && (shortenResponse.StatusCode.Equals(0) && !shortenResponse.ErrorMessages.Any()
                && string.IsNullOrWhiteSpace(shortenResponse.ExternalError)))
            {
                redirectionUrl = $"{baseUrl}/{_configuration["UrlShortnerServiceVersion"]}/{shortUrlGuid}";
            }

            return redirectionUrl;
        }
    }
}
