/*
 * Reacts to a finished PDF-from-HTML job by emailing the generated invoice to the purchasing user
 * and publishing a purchase event. HandleAsync works through several steps, any of which can stop
 * early: a tenant check, the job's success flag, splitting the output file id into item id and
 * language suffix, and loading the consumption detail and user. The invoice number then selects an
 * auto-renewal or new-subscription template. The mail is sent with a token issued for the
 * purchasing user.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace.PDFUtilities;
using Dalsalix.Blocks.Business.Signature.Services.EmailSenderService;
using Dalsalix.Blocks.Business.Signature.Services.Events;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Utilities.Marketplace;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcMarketplace;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.EventHandlers
{
    public class PdfFromHtmlCreateHandler : IEventHandler<PdfsFromHtmlCreatedEvent, bool>
    {
        /// <summary>
        /// Configured tenant id; events handled under any other tenant are skipped.
        /// </summary>
        private readonly string _tenantId;
        private readonly IEmailService _emailService;
        private readonly EventPublisher _eventPublisher;
        private readonly AccessTokenProvider _accessTokenProvider;
        private readonly ILogger<PdfFromHtmlCreateHandler> _logger;
        private readonly IMarketPlaceRepository _marketPlaceRepository;
        private readonly ISecurityContextProvider _securityContextProvider;
        public PdfFromHtmlCreateHandler(IEmailService emailService, IConfiguration configuration,
            EventPublisher eventPublisher, AccessTokenProvider accessTokenProvider, ILogger<PdfFromHtmlCreateHandler> logger,
            IMarketPlaceRepository marketPlaceRepository, ISecurityContextProvider securityContextProvider)
        {
            _logger = logger;
            _emailService = emailService;
            _eventPublisher = eventPublisher;
            _accessTokenProvider = accessTokenProvider;
            _marketPlaceRepository = marketPlaceRepository;
            _securityContextProvider = securityContextProvider;
            _tenantId = configuration.GetSection("ApiConfiguration:Tenant").Value;

        }

        public bool Handle(PdfsFromHtmlCreatedEvent @event)
        {
            // Only the asynchronous path is implemented.
            throw new System.NotImplementedException();
        }

        public async Task<bool> HandleAsync(PdfsFromHtmlCreatedEvent @event)
        {
            var securityContext = _securityContextProvider.GetSecurityContext();
            // Other tenants' events return true, so they count as handled without doing any work.
            if (securityContext.TenantId != _tenantId)
                return true;

            _logger.LogInformation(MethodBase.GetCurrentMethod().DeclaringType.FullName + " - " + MethodBase.GetCurrentMethod().Name + " "
                       + $"- Time {System.DateTime.Now} -For Command - {JsonConvert.SerializeObject(@event)}");

            // A failed PDF job returns false, and no email or event is sent.
            if (!@event.Success)
            {
                _logger.LogInformation(MethodBase.GetCurrentMethod().DeclaringType.FullName + " - " + MethodBase.GetCurrentMethod().Name + " "
                       + $"- Time {System.DateTime.Now} - Invoice Creation Falied for {@event.OutputFileId}");

                return false;
            }

            // The output file id is "<detail id>-<language suffix>", matching the attachment id
            // the templates build below.
            var itemIdSplitterResponse = GetitemId(@event.OutputFileId);
            var consumptionDetail = await _marketPlaceRepository.GetMarketplaceConsumptionDetailById(itemIdSplitterResponse.ItemId);

            if (consumptionDetail == null)
            {
                _logger.LogInformation(MethodBase.GetCurrentMethod().DeclaringType.FullName + " - " + MethodBase.GetCurrentMethod().Name + " "
                       + $"- Time {System.DateTime.Now} - No consumption detail found for {@event.OutputFileId}");

                return false;
            }
            
            // The suffix must equal the mapped language of the stored detail; otherwise the event
            // is dropped with false.
            if (MarketplaceConstants.LanguageDictionary[consumptionDetail.Language] != itemIdSplitterResponse.Language)
                return false;

            // The organization id is used both for the company name in renewal mails and for the
            // mail token.
            var orgId = await _marketPlaceRepository.GetOrgIdBySummaryId(consumptionDetail.MarketplaceConsumptionSummaryId);
            var userInfo = await _marketPlaceRepository.GetUserInfo(consumptionDetail.CreatedBy);

            if (userInfo == null)
                return false;

            // Only the last dash-separated part of the invoice number decides the template. For
            // example, "INV-100-A" ends in "A" and uses the auto-renewal template, while "INV-100"
            // ends in "100" and uses the new-subscription template.
            var invoiceSplitterList = consumptionDetail.InvoiceNumber.Split("-");
            var emailPayload = invoiceSplitterList[invoiceSplitterList.Length - 1] == "A" 
                                                                             ? await GetEmailTemplateForSubscriptionAutoRenewal(consumptionDetail, userInfo, orgId)
                                                                             : await GetEmailTemplateForNewSubscription(consumptionDetail, userInfo);

            // The mail is sent under a token issued for the purchaser; the result is only logged.
            var success = await _emailService.SendAsync(emailPayload, await GetToken(consumptionDetail.CreatedBy, orgId));

            _logger.LogInformation(success ? MethodBase.GetCurrentMethod().DeclaringType.FullName + " - " + MethodBase.GetCurrentMethod().Name + " "
                       + $"- Time {System.DateTime.Now} -Mail send to - {userInfo.FirstName} {userInfo.LastName}" :
                       MethodBase.GetCurrentMethod().DeclaringType.FullName + " - " + MethodBase.GetCurrentMethod().Name + " "
                       + $"- Time {System.DateTime.Now} -Mail send failed to - {userInfo.FirstName} {userInfo.LastName}");

            // The purchase event is published whether or not the mail succeeded, and the app name
            // is looked up again for it.
            await Notify(consumptionDetail.ItemId, await _marketPlaceRepository.GetMarketplaceAppNameById(consumptionDetail.MarketplaceConfigurationId), consumptionDetail.Name);
            // Returns true once a mail attempt was made, even if sending failed.
            return true;
        }

        /// <summary>
        /// Builds the new-subscription mail. A "de-DE" detail picks the German template, and any
        /// other language gets the default one. The payload language stays "en-US" in both cases.
        /// </summary>
        private async Task<EmailPayload> GetEmailTemplateForNewSubscription(MarketplaceConsumptionDetail consumptionDetail,
                                                                            UserBasicInfo userInfo)
        {
            var appName = await _marketPlaceRepository.GetMarketplaceAppNameById(consumptionDetail.MarketplaceConfigurationId);

            var @template = new EmailPayload
            {
                TemplateName = consumptionDetail.Language == "de-DE" ? "Marketplace_Subscription_Successfull_German" : "Marketplace_Subscription_Successfull",
                Language = "en-US",
                To = userInfo.Mail,
                Bcc = new string[] { },
                Cc = new string[] { },
                Attachments = new List<string>() { consumptionDetail.ItemId + "-" + MarketplaceConstants.LanguageDictionary[consumptionDetail.Language] },
                ReplyTo = new string[] { },
                DataContext = new Dictionary<string, string>
                {
                    { "userName", userInfo.FirstName + " " + userInfo.LastName },
                    { "appName", appName },
                    { "packageName", consumptionDetail.Name },
                    { "tenor", consumptionDetail.PackageTenor }
                },
                Subject = new Dictionary<string, string>
                {
                    { "appName", appName },
                }
            };
            return template;
        }

        /// <summary>
        /// Builds the auto-renewal mail. The organization's company name appears in both the body
        /// and the subject, and the template is chosen by language in the same way as for new
        /// subscriptions.
        /// </summary>
        private async Task<EmailPayload> GetEmailTemplateForSubscriptionAutoRenewal(MarketplaceConsumptionDetail consumptionDetail,
                                                                                    UserBasicInfo userInfo, string orgId)
        {
            var companyInfo = await _marketPlaceRepository.GetCompanyInfoByOrgId(orgId);
            var @template = new EmailPayload
            {
                TemplateName = consumptionDetail.Language == "de-DE" ? "marketplace-subscription-auto-renewal-german" : "marketplace-subscription-auto-renewal",
                Language = "en-US",
                To = userInfo.Mail,
                Bcc = new string[] { },
                Cc = new string[] { },
                Attachments = new List<string>() { consumptionDetail.ItemId + "-" + MarketplaceConstants.LanguageDictionary[consumptionDetail.Language] },
                ReplyTo = new string[] { },
                DataContext = new Dictionary<string, string>
                {
                    { "userName", userInfo.FirstName + " " + userInfo.LastName },
                    { "orgName", companyInfo.Name }
                },
                Subject = new Dictionary<string, string>
                {
                    { "orgName", companyInfo.Name }
                }
            };
            return template;
        }

        /// <summary>
        /// Rejoins every dash-separated part except the last as the item id and returns the last
        /// part as the language. For example, "abc-def-xy" gives "abc-def" and "xy". An id with no
        /// dash gives an empty item id and the whole string as the language.
        /// </summary>
        public static OutputFileIdSplitter GetitemId(string itemIdWithSuffix)
        {
            var temp = itemIdWithSuffix.Split("-");
            return new OutputFileIdSplitter
            {
                ItemId = string.Join("-", temp, 0, temp.Length - 1),
                Language = temp[temp.Length - 1]
            };
        }

        /// <summary>
        /// Issues an access token for the given user in the current tenant, with the "anonymous"
        /// role and the organization id.
        /// </summary>
        private async Task<string> GetToken(string userId, string orgId)
            => await _accessTokenProvider.CreateForUserAsync(TokenInfo.CreateForUser(_securityContextProvider.GetSecurityContext().TenantId, userId, new string[] { "anonymous" }, orgId));
        
        /// <summary>
        /// Publishes a user-specific purchase event correlated by the consumption detail id, always
        /// marked successful, with the app and plan names as content.
        /// </summary>
        private async Task Notify(string correlationId, string appName, string packageName)
        {
            var evnt = new PurchasingMarketplacePlanEvent
            {
                Success = true,
                MessageCoRelationId = correlationId,
                Content = new Dictionary<string, string>
                {
                    { "AppName", appName },
                    { "PlanName", packageName }
                }
            };
            await _eventPublisher.PublishUserSpecificEventAsync<PurchasingMarketplacePlanEvent>(evnt);
        }
    }
}
