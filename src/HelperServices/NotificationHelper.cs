/*
 * Posts notification payloads as JSON to a notifier endpoint over HTTP. The constructor derives
 * the endpoint once from the app settings base URL and an optional version value in configuration.
 * SendNotification reuses that endpoint on every call and adds a bearer token from the current
 * security context. It returns true only for a success status; a failed status or a thrown
 * exception is logged and yields false.
 */
using FluentValidation.Results;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using NPOI.SS.Formula.Functions;
using Dalsalix.Blocks.Business.Signature.Services.Models.ResponseModels;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System.Net.Http.Headers;
using System.Text;

namespace Dalsalix.Blocks.Business.Signature.Services.HelperServices;

/// <summary>
/// An injectable helper service for Signature
/// </summary>
public class NotificationHelper
{
    private readonly Uri pushNotificationUri;
    private readonly IServiceClient serviceClient;
    private readonly ISecurityContextProvider _securityContextProvider;

    private readonly ILogger<NotificationHelper> _eventNotifierServiceLogger;

    /// <summary>
    /// Constructs NotificationHelper
    /// </summary>
    /// <param name="appSettings"></param>
    /// <param name="configuration"></param>
    /// <param name="serviceClient"></param>
    /// <param name="securityContextProvider"></param>
    /// <param name="eventNotifierServiceLogger"></param>
    public NotificationHelper(IAppSettings appSettings, IConfiguration configuration,
        IServiceClient serviceClient,
        ISecurityContextProvider securityContextProvider,
        ILogger<NotificationHelper> eventNotifierServiceLogger)
    {
        this.serviceClient = serviceClient;
        _securityContextProvider = securityContextProvider;
        _eventNotifierServiceLogger = eventNotifierServiceLogger;
        // A null, empty or whitespace value leaves the version segment out of the endpoint path.
        var serviceVersion = configuration["NotifierServerBaseUrl_Version"];
        // The endpoint is computed once and held in a readonly field, so this instance never sees
        // later changes to the settings. A base URL that Uri cannot parse makes construction
        // throw.
        pushNotificationUri = DeterminePushNotificationEndPointUri(serviceVersion, appSettings);
    }

    /// <summary>
    /// Only the scheme and host of NotifierServerBaseUrl are kept. Port and path are dropped, and the
    /// endpoint uses the configured scheme. A version of "v2" inserts "/v2" before
    /// "/api/Notifier/Notify".
    /// </summary>
    private Uri DeterminePushNotificationEndPointUri(string serviceVersion, IAppSettings appSettings)
    {
        var baseUri = new Uri(appSettings.NotifierServerBaseUrl);
        var host = baseUri.Host;
        var scheme = baseUri.Scheme;

        return new Uri(string.IsNullOrWhiteSpace(serviceVersion)
            ? scheme + "://" + host + "/api/Notifier/Notify"
            : $"{scheme}://{host}/{serviceVersion}/api/Notifier/Notify");
    }

    /// <summary>
    /// Sends notification via http
    /// </summary>
    /// <param name="payload"></param>
    /// <returns></returns>
    public async Task<bool> SendNotification(object payload)
    {
        var jsonPayload = JsonConvert.SerializeObject(payload);
        // The using declarations dispose the request and its content when the method returns.
        using var request = new HttpRequestMessage(HttpMethod.Post, pushNotificationUri);
        _eventNotifierServiceLogger.LogInformation("Request uri [POST]: " + request.RequestUri.AbsoluteUri);
        using var content = request.Content = new StringContent(jsonPayload, Encoding.UTF8,
            "application/json");
        // These lines sit outside the try, so an exception while reading the security context
        // escapes to the caller instead of producing false.
        var securityContext = _securityContextProvider.GetSecurityContext();
        request.Headers.Authorization = new AuthenticationHeaderValue("bearer", securityContext.OauthBearerToken);

        try
        {
            var response = await serviceClient.SendToHttpAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                // The error body is read only for the log; the method then falls through to return
                // false.
                var errorBody = await response.Content.ReadAsStringAsync();
                _eventNotifierServiceLogger.LogError("Error sending notification. Reason: " + errorBody);
            }
            else
            {
                _eventNotifierServiceLogger.LogInformation("Notification send to tenant: " + securityContext.TenantId
                    + " and user: " + securityContext.UserId);
                return true;
            }
        }
        catch (Exception e)
        {
            _eventNotifierServiceLogger.LogError(e, e.Message);
        }

        return false;
    }
}
