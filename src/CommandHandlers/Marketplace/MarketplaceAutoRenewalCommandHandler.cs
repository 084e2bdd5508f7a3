/*
 * Switches auto-renewal on or off for a marketplace item. The command is validated first, and then
 * the repository updates the flag. If the update succeeds, the handler emails each admin returned
 * by the repository, except the caller, and then publishes an event. Exceptions raised inside the
 * try block come back as a BadRequest response instead of propagating. The mail step and the event
 * step each read the security context, so both use the identity of the current caller.
 */
using System.Reflection;
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.EmailSenderService;
using Dalsalix.Blocks.Business.Signature.Services.Events;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator.Marketplace;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Marketplace;

public class MarketplaceAutoRenewalCommandHandler :
        ICommandHandler<MarketplaceAutoRenewalCommand, MarketplaceResponse>
{
    private readonly IEmailService _emailService;
    private readonly EventPublisher _eventPublisher;
    private readonly AccessTokenProvider _accessTokenProvider;
    private readonly MarketplaceAutoRenewalValidator _validator;
    private readonly IMarketPlaceRepository _marketPlaceRepository;
    private readonly ISecurityContextProvider _securityContextProvider;
    private readonly ILogger<MarketplaceAutoRenewalCommandHandler> _logger;

    public MarketplaceAutoRenewalCommandHandler(
        IEmailService emailService,
        EventPublisher eventPublisher,
        AccessTokenProvider accessTokenProvider,
        MarketplaceAutoRenewalValidator validator,
        IMarketPlaceRepository marketPlaceRepository,
        ISecurityContextProvider securityContextProvider, 
        ILogger<MarketplaceAutoRenewalCommandHandler> logger)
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
    /// Only the async path is supported, so callers must use HandleAsync because this always throws
    /// NotSupportedException.
    /// </summary>
    public MarketplaceResponse Handle(MarketplaceAutoRenewalCommand command)
    {
        throw new NotSupportedException();
    }

    public async Task<MarketplaceResponse> HandleAsync(MarketplaceAutoRenewalCommand command)
    {
        // Logs the handler type, method name, time and the whole command serialized as JSON; it
        // sits outside the try, so an exception here is not turned into a response.
        _logger.LogInformation($"{System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType?.FullName} - {System.Reflection.MethodBase.GetCurrentMethod()?.Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");

        try
        {
            var validationResult = _validator.Validate(command);
            if (!validationResult.IsValid)
            {
                // Each FluentValidation failure becomes an ErrorSpecification with its property
                // name and message, and all of them are returned together with status 400.
                return MarketplaceCustomResponse.Build().WithErrors(validationResult.Errors.Select(x => new ErrorSpecification
                {
                    PropertyName = x.PropertyName,
                    ErrorMessage = x.ErrorMessage
                }).ToArray()).WithStatusCode(System.Net.HttpStatusCode.BadRequest);
            }

            var updateResult = await _marketPlaceRepository.UpdateAutoRenewal(command.ItemId,
                command.IsAutoRenwalActive);
            // A false result means the repository did not apply the change; no mail or event is
            // produced, and a generic error is returned with status 400.
            if (updateResult)
            {
                // Mail is sent before the event is published, so if mailing throws, the event is
                // skipped and the caller gets BadRequest even though the update was already
                // stored.
                await SendMailToAdmins(command.IsAutoRenwalActive);
                await Notify(command.ItemId, command.IsAutoRenwalActive);
                return MarketplaceCustomResponse.Build()
                    .WithStatusCode(System.Net.HttpStatusCode.OK);
            }

            return MarketplaceCustomResponse.Build()
                .WithError("Action has not been performed!")
                .WithStatusCode(System.Net.HttpStatusCode.BadRequest);

        }
        catch (Exception ex)
        {
            // The exception message becomes the only error text, and the status is 400 whatever
            // the cause.
            return MarketplaceCustomResponse.Build().WithError(ex.Message)
                .WithStatusCode(System.Net.HttpStatusCode.BadRequest);
        }
    }
    
    private async Task SendMailToAdmins(bool isAutoRenewalActive)
    {
        var context = _securityContextProvider.GetSecurityContext();
        var adminList = await _marketPlaceRepository.GetAdminList();
        // Turns the caller's bearer token into the access token that is passed to every email
        // send.
        var accessToken = await _accessTokenProvider.CreateFromAccessTokenAsync(context.OauthBearerToken);
        var orgInfo = await _marketPlaceRepository.GetCompanyInfoByOrgId(context.OrganizationId);
        
        foreach (var admin in adminList)
        {
            // Skips the admin who made the change, matched by exact email string equality.
            if (admin.Email == context.Email)
                continue;
            // The template depends on the flag and the caller's language: enabling with "de-DE"
            // selects the German enable template, and any other language selects the plain one;
            // disabling works the same way. The payload Language is always "en-US".
            var emailPayload = new EmailPayload
            {
                TemplateName = isAutoRenewalActive
                    ? context.Language == "de-DE"
                        ? "marketplace-enable-auto-renewal-german"
                        : "marketplace-enable-auto-renewal"
                    : context.Language == "de-DE"
                        ? "marketplace-disable-auto-renewal-german"
                        : "marketplace-disable-auto-renewal",
                Language = "en-US",
                To = admin.Email,
                Bcc = Array.Empty<string>(),
                Cc = Array.Empty<string>(),
                Attachments = new List<string>(),
                ReplyTo = Array.Empty<string>(),
                DataContext = new Dictionary<string, string>()
                {
                    { "userName", admin.FirstName + " " + admin.LastName },
                    { "orgName", orgInfo.Name },
                    { "adminName", context.DisplayName }
                },
                Subject = new Dictionary<string, string>()
                {
                    { "orgName", orgInfo.Name }
                }
            };
            // Sends are awaited one after another, so a failure stops mail to the remaining
            // admins.
            await _emailService.SendAsync(emailPayload, accessToken);
        }
    }
    
    /// <summary>
    /// correlationId receives the command's ItemId and is carried as MessageCoRelationId.
    /// </summary>
    private async Task Notify(string correlationId, bool isAutoRenewalActive)
    {
        var context = _securityContextProvider.GetSecurityContext();
        // Success is fixed to true because this runs only after a successful update; the caller's
        // display name goes under "UserName".
        var eventData = new ChangingMarketplaceAutoRenewalEvent
        {
            Success = true,
            MessageCoRelationId = correlationId,
            IsAutoRenewalActive = isAutoRenewalActive,
            Content = new Dictionary<string, string>()
            {
                { "UserName", context.DisplayName }
            }
        };
        await _eventPublisher.PublishFilterSpecificEventAsync(eventData);
    }
}
