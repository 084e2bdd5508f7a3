/*
 * Sends push notifications by posting a JSON payload to a notifier endpoint. The endpoint is fixed
 * once at construction from the configured base URL and an optional version. Each call attaches
 * the current user's bearer token. A failed status has its body logged as an error, but the
 * response is still returned to the caller rather than thrown.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Services
{
    public class NotifierService : INotifierService
    {
        private readonly IServiceClient _serviceClient;
        private readonly Uri _pushNotificationEndPointUri;
        private readonly ILogger<NotifierService> _eventNotifierServiceLogger;
        private readonly ISecurityContextProvider _securityContextProvider;

        public NotifierService(IConfiguration configuration,IAppSettings appSettings, IServiceClient serviceClient, ILogger<NotifierService> eventNotifierServiceLogger,
            ISecurityContextProvider securityContextProvider)
        {
            _serviceClient = serviceClient;
            _eventNotifierServiceLogger = eventNotifierServiceLogger;
            _securityContextProvider = securityContextProvider;
            // The endpoint is computed once here, so changes to the settings take effect only for
            // new instances.
            _pushNotificationEndPointUri = DeterminePushNotificationEndPointUri(appSettings.NotifierServerBaseUrl, configuration["NotifierServerBaseUrl_Version"]);
        }

        /// <summary>
        /// Only the scheme and host of the configured base URL are kept; its port and path are
        /// dropped.
        /// </summary>
        private Uri DeterminePushNotificationEndPointUri(string notifierServerBaseUrl, string serviceVersion)
        {
            var baseUri = new Uri(notifierServerBaseUrl);
            var host = baseUri.Host;
            var scheme = baseUri.Scheme;
            return string.IsNullOrWhiteSpace(serviceVersion) ? new Uri($"{scheme}://{host}/api/Notifier/Notify") :
                new Uri($"{scheme}://{host}/{serviceVersion}/api/Notifier/Notify");
        }

        public async Task<HttpResponseMessage> NotifyAsync(object payload)
        {
            // The request is disposed when the method returns. The response is not disposed here,
            // and ownership passes to the caller.
            using (var request = new HttpRequestMessage { RequestUri = _pushNotificationEndPointUri, Method = HttpMethod.Post })
            {
                var payloadJson = JsonConvert.SerializeObject(payload);
                request.Content = new StringContent(payloadJson, Encoding.UTF8, "application/json");

                // The token comes from the security context at call time, so each notification
                // carries the current caller's credentials.
                var oauthBearerToken = _securityContextProvider.GetSecurityContext().OauthBearerToken;
                request.Headers.Authorization = new AuthenticationHeaderValue("bearer", oauthBearerToken);

                _eventNotifierServiceLogger.LogDebug($"Push notification service ({_pushNotificationEndPointUri.AbsoluteUri}) is being called.");
                var response = await _serviceClient.SendToHttpAsync(request);

                // A non-success status is logged together with the response body. No exception is
                // raised, so callers must check the returned status themselves.
                if (!response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    _eventNotifierServiceLogger.LogError($"Error in sending push notification.\r\nNotification service response status code {response.StatusCode}.\r\nDetail: {content}");
                }
                
                return response;
            }
        }
    }
}
