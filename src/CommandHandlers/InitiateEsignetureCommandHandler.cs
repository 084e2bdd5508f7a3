/*
 * Exchanges a caller's bearer token for an identity-service token, switches that token to an
 * organization returned by a lookup service, and forwards a signature-document command using the
 * result. HandleAsync runs the steps in a fixed order. The first exchange yields access and
 * refresh tokens, and the user_id and user_name claims read from that access token feed
 * GetIgb2bSpecific. Its OrganizationId, together with the refresh token, feeds the second
 * exchange. The final access token then authorizes PassThePayloadToEsig. All HTTP traffic goes
 * through the injected service client, with base addresses taken from the MsIdentity, Referer and
 * ArcService configuration keys.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Adhoc;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Genesis.Framework.Repositories;
using DalsalixBlocks.Uam.Driver;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{

    public class InitiateEsignetureCommandHandler : ICommandHandler<InitiateEsignetureCommand, SetEsignetureDocumentResponse>
    {
        private readonly IESingatureRepository _eSingatureRepository;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly IUamServiceClient _uamServiceClient;
        private readonly IConfiguration _configuration;
        private readonly IServiceClient _serviceClient;
        private readonly ILogger<InitiateEsignetureCommandHandler> _logger;
        private readonly AccessTokenProvider _accessTokenProvider;

        public InitiateEsignetureCommandHandler(IESingatureRepository eSingatureRepository, ISecurityContextProvider securityContextProvider, IUamServiceClient uamServiceClient, IServiceClient serviceClient, ILogger<InitiateEsignetureCommandHandler> logger, IConfiguration configuration, AccessTokenProvider accessTokenProvider, ImpersonationContextProvider impersonationContextProvider, AccessTokenProvider tokenProvider)
        {
            _eSingatureRepository = eSingatureRepository;
            _securityContextProvider = securityContextProvider;
            _uamServiceClient = uamServiceClient;
            _configuration = configuration;
            _logger = logger;
            _serviceClient = serviceClient;
            _accessTokenProvider = accessTokenProvider;
        }

        /// <summary>
        /// Synchronous entry point that blocks on HandleAsync and returns its result.
        /// </summary>
        public SetEsignetureDocumentResponse Handle(InitiateEsignetureCommand command) 
        {
            return HandleAsync(command).Result;
        }

        public async Task<SetEsignetureDocumentResponse> HandleAsync(InitiateEsignetureCommand command)
        {
            // "identity/token" is appended with no separator, so the MsIdentity value must already
            // end with one.
            var tokenExchangeUri = _configuration["MsIdentity"] + "identity/token";

            var tokenRequestBody = new Dictionary<string, string>
            {
                {"grant_type", "exchange_token"},
                {"jwt_token", command.Token.Replace("Bearer ", "").Replace("bearer ", "")}
            };

            // Both exchanges send the configured Referer as the Referrer header; new Uri throws if
            // that setting is missing or not an absolute address.
            var tokenResponse = await GetTokenAsync(tokenRequestBody, new Uri(_configuration["Referer"]), tokenExchangeUri);
            var handler = new JwtSecurityTokenHandler();
            handler.ReadToken(tokenResponse.access_token);

            // The cast gives null when the token read is not a JwtSecurityToken.
            var jwt = handler.ReadToken(tokenResponse.access_token) as JwtSecurityToken;


            // First throws when no claim of that type exists, so the exchanged token must carry
            // both user_id and user_name.
            var userId = jwt.Claims.First(claim => claim.Type == "user_id").Value;
            var userName = jwt.Claims.First(claim => claim.Type == "user_name").Value;

            var igb2bSpecificResponse = await GetIgb2bSpecific(tokenResponse, userId, userName);

            // The second exchange depends on the first two calls: it reuses the first exchange's
            // refresh token and the OrganizationId from the lookup to move the session into that
            // organization.
            var tokenRequestBody_2 = new Dictionary<string, string>
            {
                {"grant_type", "switch_organization"},
                {"refresh_token", tokenResponse.refresh_token},
                {"organization_id", igb2bSpecificResponse.OrganizationId}
            };

            var finalToken = await GetTokenAsync(tokenRequestBody_2, new Uri(_configuration["Referer"]), tokenExchangeUri);

            return await PassThePayloadToEsig(command.SetEsignetureDocumentCommand, finalToken);
        }

        /// <summary>
        /// Posts the command as JSON to the ArcService SetEsignetureDocumentCommand route,
        /// authorized with the final access token, and deserializes the body into the response type
        /// without checking the HTTP status.
        /// </summary>
        private async Task<SetEsignetureDocumentResponse> PassThePayloadToEsig(SetEsignetureDocumentCommand payLoad, TokenResponse actualToken)
        {
            var request = new HttpRequestMessage();
            request.Headers.Add("Authorization", "bearer " + actualToken.access_token);
            request.Method = HttpMethod.Post;
            request.RequestUri = new Uri(_configuration["ArcService"] + "/Esig/SetEsignetureDocumentCommand");
            request.Content = new StringContent(JsonConvert.SerializeObject(payLoad), Encoding.UTF8, "application/json");
            var response= await _serviceClient.SendToHttpAsync(request);

            var content = await response.Content.ReadAsStringAsync();

            var setEsignetureDocumentResponse=JsonConvert.DeserializeObject<SetEsignetureDocumentResponse>(content);
            return setEsignetureDocumentResponse;
        }

        /// <summary>
        /// Sends the user id and name to the ArcService GetIgb2bSpecific route, authorized with a
        /// tenant-admin token from the access token provider rather than the exchanged user token.
        /// </summary>
        private async Task<GetIgb2bSpecificResponse> GetIgb2bSpecific(TokenResponse token, string userId, string userName)
        {
            var payLoad = new { UserId = userId, UserName = userName };
            string accessToken = await _accessTokenProvider.CreateForTenantAdminAsync("YOUR_TENANT_ID");

            var request = new HttpRequestMessage();

            request.Headers.Add("Authorization", "bearer " + accessToken);
            request.Method = HttpMethod.Post;
            request.RequestUri = new Uri(_configuration["ArcService"] + "/Token/GetIgb2bSpecific");
            request.Content = new StringContent(JsonConvert.SerializeObject(payLoad), Encoding.UTF8,
                "application/json");
            var response =await _serviceClient.SendToHttpAsync(request);
            var content = await response.Content.ReadAsStringAsync();

            var getIgb2bSpecificResponse = JsonConvert.DeserializeObject<GetIgb2bSpecificResponse>(content);
            return getIgb2bSpecificResponse;

        }

        /// <summary>
        /// Posts the given parameters form-urlencoded to the token endpoint and deserializes the
        /// JSON reply into a TokenResponse.
        /// </summary>
        private async Task<TokenResponse> GetTokenAsync(Dictionary<string, string> tokenRequestParameters, Uri referrer,
            string tokenEndPointUri)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Post, tokenEndPointUri))
            {
                request.Content = new FormUrlEncodedContent(tokenRequestParameters);
                request.Headers.Referrer = referrer;

                using (var response = await  _serviceClient.SendToHttpAsync(request))
                {
                    // On a non-success status it logs only the parameter names, not their values,
                    // plus the response body, and returns an empty TokenResponse instead of
                    // throwing, so callers receive default field values.
                    if (!response.IsSuccessStatusCode)
                    {
                        var body = await response.Content.ReadAsStringAsync();
                        _logger.LogError(
                            $"Error invoking token endpoint: {request.RequestUri.AbsoluteUri} with parameters: {JsonConvert.SerializeObject(tokenRequestParameters.Keys)}.\r\nResponse: {body}");
                        return new TokenResponse();
                    }

                    var tokenInfo = await response.Content.ReadAsStringAsync();
                    var tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(tokenInfo);
                    return tokenResponse;
                }
            }
        }
    }
}
