/*
 * Sends a reminder email for each marketplace plan that the repository returns as due for an
 * auto-renewal reminder, and returns the item ids of the plans it handled. For each plan it loads
 * the creating user and the plan's organization, creates an access token for that user and
 * organization, and sends a templated mail with that token. Plans are handled one at a time, in
 * the order the repository returns them. Any exception ends the loop and produces a BadRequest
 * response that carries the exception message, and the ids collected before the failure are not
 * returned.
 */
using System.Net;
using System.Reflection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.EmailSenderService;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using TokenInfo = DalsalixBlocks.Genesis.Framework.Infrastructure.TokenInfo;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Marketplace;

/// <summary>
/// Handles the reminder command with no input of its own beyond logging it: which plans get a
/// reminder is decided entirely by the repository query.
/// </summary>
public class AutoRenewalReminderCommandHandler : ICommandHandler<AutoRenewalReminderCommand, MarketplaceResponse>
{
    private readonly IEmailService _emailService;
    private readonly AccessTokenProvider _accessTokenProvider;
    private readonly IMarketPlaceRepository _marketPlaceRepository;
    private readonly ISecurityContextProvider _securityContextProvider;
    private readonly ILogger<RenewMarketplacePlanCommandHandler> _logger;

    public AutoRenewalReminderCommandHandler(IEmailService emailService, AccessTokenProvider accessTokenProvider, IMarketPlaceRepository marketPlaceRepository, ISecurityContextProvider securityContextProvider, ILogger<RenewMarketplacePlanCommandHandler> logger)
    {
        _logger = logger;
        _emailService = emailService;
        _accessTokenProvider = accessTokenProvider;
        _marketPlaceRepository = marketPlaceRepository;
        _securityContextProvider = securityContextProvider;
    }

    public async Task<MarketplaceResponse> HandleAsync(AutoRenewalReminderCommand command)
    {
        _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} " +
                               $"- Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");

        try
        {
            var returnData = new List<string>();
            var expiredPlans =  await _marketPlaceRepository.GetExpiredMarketplacePlansForReminder();
            foreach (var expiredMarketplacePlan in expiredPlans)
            {
                var userInfo = await _marketPlaceRepository.GetUserInfo(expiredMarketplacePlan.CreatedBy);
                var orgInfo = await _marketPlaceRepository.GetCompanyInfoByOrgId(expiredMarketplacePlan.OrganizationIdentity);
                // A new token is created for every plan, even when several plans share a creator,
                // and the mail is sent under that plan creator's identity rather than the
                // caller's.
                var token = await GetToken(expiredMarketplacePlan.CreatedBy, expiredMarketplacePlan.OrganizationIdentity);
                await SendMail(userInfo, orgInfo, expiredMarketplacePlan.Language, token);
                // The ItemId is recorded once the send has completed.
                returnData.Add(expiredMarketplacePlan.ItemId);
            }

            _logger.LogInformation($"AutoRenewal ReminderIds - {JsonConvert.SerializeObject(returnData)}");
            // The result is the list of reminded item ids; with no plans due it is an empty list
            // with status OK.
            return MarketplaceCustomResponse.Build().WithStatusCode(HttpStatusCode.OK).WithResult(returnData);
        }
        catch (Exception e)
        {
            // The whole exception object is serialized into the log, while only its message goes
            // back in the response.
            _logger.LogError($"AutoRenewal ReminderIds - {JsonConvert.SerializeObject(e)}");
            return MarketplaceCustomResponse.Build().WithError(e.Message).WithStatusCode(HttpStatusCode.BadRequest);
        }
    }

    /// <summary>
    /// Each mail goes only to the user's address, with empty Cc, Bcc, reply-to and attachment
    /// lists. The template is the German one only when language is exactly "de-DE"; any other
    /// value, including null, gets the default template. The Language field itself is fixed at
    /// "en-US". The body receives the user's first and last name joined by a space, and the subject
    /// receives the organization name.
    /// </summary>
    private async Task SendMail(UserBasicInfo userInfo, CompanyInfo orgInfo, string language, string token) =>
        await _emailService.SendAsync(new EmailPayload
        {
            To = userInfo.Mail,
            Bcc = Array.Empty<string>(),
            Cc = Array.Empty<string>(),
            Attachments = new List<string>(),
            ReplyTo = Array.Empty<string>(),
            DataContext = new Dictionary<string, string> { { "userName", userInfo.FirstName + " " + userInfo.LastName } },
            Language = "en-US",
            TemplateName = language == "de-DE" ? "marketplace-reminder-for-auto-renewal-german" 
                : "marketplace-reminder-for-auto-renewal",
            Subject = new Dictionary<string, string> { { "orgName", orgInfo.Name } }
        }, token);

    /// <summary>
    /// The token's tenant comes from the current security context, while the user and organization
    /// come from the plan, with a single role "anonymous".
    /// </summary>
    private async Task<string> GetToken(string userId, string orgId) =>
        await _accessTokenProvider.CreateForUserAsync(TokenInfo.CreateForUser(_securityContextProvider.GetSecurityContext().TenantId,
            userId, new List<string> { "anonymous" }, orgId));
}
