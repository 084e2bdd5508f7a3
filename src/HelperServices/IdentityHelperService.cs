/*
 * Exchanges an incoming JWT for a token scoped to one organization, using two posts to the
 * identity token endpoint. The first post trades the JWT for a user token, whose access token must
 * carry user_id and user_name claims. Its refresh token feeds the second post, which switches to
 * the given organization and whose response is returned.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Headers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Adhoc;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.HelperServices;

public class IdentityHelperService : IIdentityHelperService
{
    private readonly IConfiguration _configuration;
    private readonly ILogger<IdentityHelperService> _logger;
    private readonly IServiceClient _serviceClient;


    public IdentityHelperService(IConfiguration configuration, ILogger<IdentityHelperService> logger, IServiceClient serviceClient)
    {
        _configuration = configuration;
        _logger = logger;
        _serviceClient = serviceClient;
    }


    public async Task<TokenResponse> GetEcapTokenFromJwtToken(string jwtToken, string orgId)
    {
        // Plain concatenation, so the configured MsIdentity base must end with a slash.
        string tokenExchangeUri = _configuration["MsIdentity"] + "identity/token";

        var passwordTokenRequestParameters = new Dictionary<string, string>
        {
            { "grant_type", "exchange_token" },
            { "jwt_token", jwtToken }
        };

        TokenResponse userToken =
            await GetTokenAsync(passwordTokenRequestParameters, new Uri(_configuration["Referer"]), tokenExchangeUri);
        var handler = new JwtSecurityTokenHandler();
        handler.ReadToken(userToken.access_token);
        // A failed first exchange returns an empty TokenResponse, so a null access token makes
        // ReadToken throw here instead of reaching the organization switch.
        var jsonToken = handler.ReadToken(userToken.access_token) as JwtSecurityToken;

        // First throws InvalidOperationException when either claim is absent.
        string userIdInToken = jsonToken.Claims.First(claim => claim.Type == "user_id").Value;
        string usenameInToken = jsonToken.Claims.First(claim => claim.Type == "user_name").Value;

        passwordTokenRequestParameters = new Dictionary<string, string>
        {
            { "grant_type", "switch_organization" },
            { "refresh_token", userToken.refresh_token },
            { "organization_id", orgId }
        };

        TokenResponse switchToken =
            await GetTokenAsync(passwordTokenRequestParameters, new Uri(_configuration["Referer"]), tokenExchangeUri);
        return switchToken;
    }

    private async Task<TokenResponse> GetTokenAsync(Dictionary<string, string> tokenRequestParameters, Uri referrer,
        string tokenEndPointUri)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, tokenEndPointUri);

        request.Content = new FormUrlEncodedContent(tokenRequestParameters);

        // Disposing the request also disposes its form content.
        using (request)
        {
            request.Headers.Referrer = referrer;
            using (var response = await _serviceClient.SendToHttpAsync(request))
            {
                if (!response.IsSuccessStatusCode)
                {
                    var error = await response.Content.ReadAsStringAsync();
                    // Only parameter names are logged, which keeps the JWT and refresh token
                    // values out of the log.
                    _logger.LogError(
                        $"Error invoking token endpoint: {request.RequestUri.AbsoluteUri} with parameters: {string.Join(", ", tokenRequestParameters.Keys)}.\r\nResponse: {error}");
                    // Failure is signalled by an empty TokenResponse, not an exception, so callers
                    // must check its fields.
                    return new TokenResponse();
                }

                return JsonConvert.DeserializeObject<TokenResponse>(await response.Content.ReadAsStringAsync());
            }
        }
    }
}
