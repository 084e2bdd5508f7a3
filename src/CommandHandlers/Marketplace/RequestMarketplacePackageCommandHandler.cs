/*
 * Records a user's request for a marketplace package and alerts the administrators about it.
 * HandleAsync validates the command and stores the request through the repository. It then emails
 * every admin returned by GetAdminList and publishes a RequestingMarketplacePlanEvent keyed by the
 * new request ID. A failed validation returns BadRequest with errors listed per property. An empty
 * insert result returns BadRequest before any mail or event, and an exception returns BadRequest
 * with its message.
 */
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.EmailSenderService;
using Dalsalix.Blocks.Business.Signature.Services.Events;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Utilities.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Validator.Marketplace;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System.Net;
using System.Reflection;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Marketplace
{
    public class RequestMarketplacePackageCommandHandler : ICommandHandler<RequestMarketplacePackageCommand, MarketplaceResponse>
    {
        private readonly IEmailService _emailService;
        private readonly EventPublisher _eventPublisher;
        private readonly AccessTokenProvider _accessTokenProvider;
        private readonly IMarketPlaceRepository _marketPlaceRepository;
        private readonly RequestMarketplacePackageValidator _validator;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly ILogger<RequestMarketplacePackageCommandHandler> _logger;

        public RequestMarketplacePackageCommandHandler(
            IEmailService emailService,
            EventPublisher eventPublisher,
            AccessTokenProvider accessTokenProvider,
            RequestMarketplacePackageValidator validator,
            IMarketPlaceRepository marketPlaceRepository,
            ISecurityContextProvider securityContextProvider,
            ILogger<RequestMarketplacePackageCommandHandler> logger)
        {
            _logger = logger;
            _validator = validator;
            _emailService = emailService;
            _eventPublisher = eventPublisher;
            _accessTokenProvider = accessTokenProvider;
            _marketPlaceRepository = marketPlaceRepository;
            _securityContextProvider = securityContextProvider;
        }

        /// <summary>
        /// Only HandleAsync is supported, and this synchronous entry point always throws.
        /// </summary>
        public MarketplaceResponse Handle(RequestMarketplacePackageCommand command)
        {
            throw new NotSupportedException();
        }

        public async Task<MarketplaceResponse> HandleAsync(RequestMarketplacePackageCommand command)
        {
            _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
            try
            {
                // Validation runs before any write, so an invalid command leaves no stored
                // request.
                var validationResult = await _validator.ValidateAsync(command);
                if (!validationResult.IsValid)
                {
                    return MarketplaceCustomResponse
                        .Build()
                        .WithErrors(validationResult.Errors
                        .Select(x => new ErrorSpecification()
                        {
                            PropertyName = x.PropertyName,
                            ErrorMessage = x.ErrorMessage
                        }).ToArray())
                        .WithStatusCode(HttpStatusCode.BadRequest);
                }

                // The returned ID identifies the stored request and is later used as the event's
                // correlation ID.
                var requestedId = await _marketPlaceRepository.InsertMarketplaceRequest(
                    command.MarketplaceConfigurationId,
                    command.MarketplacePackageId,
                    command.MarketplacePackageConsumptionId);

                // A null or empty ID is treated as a failed insert, and then no admin is emailed
                // and no event is published.
                if (string.IsNullOrEmpty(requestedId))
                {
                    return MarketplaceCustomResponse
                            .Build()
                            .WithError("Action has not been performed!")
                            .WithStatusCode(HttpStatusCode.BadRequest);
                }

                // The admin list comes from the repository with no arguments, so this handler does
                // not narrow it by organization.
                var adminInfoResonse = await _marketPlaceRepository.GetAdminList();
                var securityContext = _securityContextProvider.GetSecurityContext();

                // Mail goes out before the event is published. An exception in SendMail therefore
                // also skips Notify, even though the request is already stored.
                await SendMail(adminInfoResonse, securityContext, command.DataContext);
                await Notify(requestedId, command.DataContext);

                return MarketplaceCustomResponse
                        .Build()
                        .WithStatusCode(HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                // This path writes no log entry. The failure reaches the caller only through the
                // error message.
                return MarketplaceCustomResponse
                        .Build()
                        .WithError(ex.Message)
                        .WithStatusCode(HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// One access token, derived from the caller's bearer token, is created once and reused for
        /// every admin's email.
        /// </summary>
        private async Task SendMail(
            List<AdminInfoResponse> adminInfoResonse,
            SecurityContext securityContext,
            RequestDataContext dataContext)
        {
            var accessToken = await _accessTokenProvider.CreateFromAccessTokenAsync(securityContext.OauthBearerToken);
            foreach (var item in adminInfoResonse)
            {
                // Each admin gets a separate email personalized with their own name. The template
                // is the German one only when the caller's language is exactly "de-DE"; any other
                // value uses the default template. The Language field stays "en-US" in both cases.
                var payload = new EmailPayload
                {
                    To = item.Email,
                    Bcc = new string[] { },
                    Cc = new string[] { },
                    Attachments = new List<string>(),
                    ReplyTo = new string[] { },
                    DataContext = new Dictionary<string, string>
                    {
                        {"senderName", dataContext.SenderName },
                        {"userName", item.FirstName + " " + item.LastName},
                        {"appName", dataContext.AppName },
                        {"packageName", dataContext.PackageName},
                        {"tenor", dataContext.Tenor },
                        {"orgName", dataContext.OrgName},
                    },
                    Language = "en-US",
                    TemplateName = securityContext.Language == "de-DE" ? "Marketplace_Request_German" : "Marketplace_Request",

                    Subject = new Dictionary<string, string>()
                    {
                        {"packageDetail", MarketplaceConstants.PackageDetailSubejct(dataContext.AppName, dataContext.PackageName, dataContext.Tenor) }
                    }
                };
                _emailService.SendAsync(payload, accessToken);
            }
        }

        /// <summary>
        /// The event carries the caller's display name together with the app and plan names.
        /// MessageCoRelationId links it to the stored request.
        /// </summary>
        private async Task Notify(string correlationId, RequestDataContext dataContext)
        {
            var securityContext = _securityContextProvider.GetSecurityContext();
            var @event = new RequestingMarketplacePlanEvent
            {
                Success = true,
                MessageCoRelationId = correlationId,
                Content = new Dictionary<string, string>
                {
                    {"UserName", securityContext.DisplayName},
                    {"AppName", dataContext.AppName},
                    {"PlanName", dataContext.PackageName}
                }
            };

            await _eventPublisher.PublishFilterSpecificEventAsync(@event);
        }
    }
}
