/*
 * Creates campaigns through a remote service and totals campaign event counts. CreateCampaign
 * posts the campaign to a configured endpoint, authorised by a token that GetTheAccessToken builds
 * from the caller's security context via CreateTokenObject. GetEventCountFromArcCampaignLogs adds
 * a count stored in an analytics JSON string to a count the repository reads from campaign logs.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.UltimateCampaign;
using DalsalixBlocks.Genesis.Framework;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.DomainServices.Campaign
{
    public class CampaignService
    {

        private readonly ILogger<CampaignService> _logger;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly AccessTokenProvider _accessTokenProvider;
        private readonly IConfiguration _configuration;
        private readonly HttpHelperService _httpHelperService;
        private readonly ICampaignRepository _campaignRepository;
        public CampaignService(ILogger<CampaignService> logger, ISecurityContextProvider securityContextProvider, AccessTokenProvider accessTokenProvider, IConfiguration configuration, HttpHelperService httpHelperService, ICampaignRepository campaignRepository)
        {
            _logger = logger;
            _securityContextProvider = securityContextProvider;
            _accessTokenProvider = accessTokenProvider;
            _configuration = configuration;
            _httpHelperService = httpHelperService;
            _campaignRepository = campaignRepository;
        }

        public async Task<bool> CreateCampaign(ArcCampaign campaign)
        {
            // A missing configuration key concatenates as an empty string, so the URL is still
            // built without an exception.
            string url = _configuration["Microservice_Base_Url"] + "/" + _configuration["CampaignService"] + "/Campaign/Campaign/MakeCampaign";

            // A new user token is created on every call. Item2 of the returned tuple is only
            // logged, and only on failure.
            var response = await _httpHelperService.MakeHttpRequest<CommandResponse>(campaign, await GetTheAccessToken(), url);


            _logger.LogInformation("Create Campaign -- result -- {response}", JsonConvert.SerializeObject(response));
            // Success needs both a deserialised response and a valid Errors state; a null Item1
            // counts as failure without Errors being read.
            if (response.Item1 != null && response.Item1.Errors.IsValid)
            {
                return true;
            }

            _logger.LogError("Error -- {responseOfItem2}", JsonConvert.SerializeObject(response.Item2));
            return false;
        }

        public async Task<string> GetTheAccessToken()
        {
            var tokenInfo = CreateTokenObject();

            return await _accessTokenProvider.CreateForUserAsync(tokenInfo);
        }

        /// <summary>
        /// The caller's identity is copied into a one-day token with an empty access token, and
        /// globaladmin is appended to the roles. Concat yields a new sequence, leaving the
        /// context's Roles as they are.
        /// </summary>
        public TokenInfo CreateTokenObject()
        {
            var securityContext = _securityContextProvider.GetSecurityContext();
            TokenInfo tokenInfo = new TokenInfo();
            tokenInfo.AccessToken = string.Empty;
            tokenInfo.DisplayName = securityContext.DisplayName;
            tokenInfo.Email = securityContext.Email;
            tokenInfo.Language = securityContext.Language;
            tokenInfo.LifeSpan = TimeSpan.FromDays(1);
            tokenInfo.Origin = securityContext.RequestOrigin;
            tokenInfo.PhoneNumber = securityContext.PhoneNumber;
            tokenInfo.Roles = securityContext.Roles.Concat(new[] { "globaladmin" });
            tokenInfo.SiteId = securityContext.SiteId;
            tokenInfo.SiteName = securityContext.SiteName;
            tokenInfo.TenantId = securityContext.TenantId;
            tokenInfo.UserId = securityContext.UserId;
            tokenInfo.UserName = securityContext.UserName;
            return tokenInfo;

        }

        /// <summary>
        /// The analytics property named by eventType holds the stored count. Its DateTime property
        /// goes to the repository together with the campaign id and event type.
        /// </summary>
        public async Task<long> GetEventCountFromArcCampaignLogs(string campaignId, string analytics, string eventType)
        {
            DateTime? dateTime = null;
            long eventCount = 0;

            // Null or empty analytics leave dateTime null and the stored count zero, so only the
            // repository count is returned.
            if (!string.IsNullOrEmpty(analytics))
            {

                // Malformed JSON throws here. JSON that is not an object skips both lookups.
                var jsonObj = JsonConvert.DeserializeObject(analytics);

                if (jsonObj is JObject jsonObject && jsonObject.TryGetValue("DateTime", out JToken value))
                {
                    dateTime = value.ToObject<DateTime?>();
                }

                if (jsonObj is JObject jsonObject2 && jsonObject2.TryGetValue(eventType, out JToken value2))
                {
                    eventCount = value2.ToObject<long>();
                }
            }

            // A negative stored count is clamped to zero before the addition.
            eventCount = Math.Max(eventCount, 0);

            var tempEventCount = eventCount;
            var logCount = await _campaignRepository.GetEventCountFromArcCampaignLogs(campaignId, eventType, dateTime);

            // For example, analytics {"DateTime":…, "Open":5} with eventType Open and a repository
            // count of 3 gives 8.
            eventCount = tempEventCount + logCount;

            return eventCount;
        }
    }
}
