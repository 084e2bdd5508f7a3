/*
 * Handles a single sign-on entry request. It resolves the SSO configuration named in the command,
 * obtains a token, stores that token in the key store under a new id and returns a redirect URL
 * carrying the id. Internal configurations reuse the caller's bearer token after a tenant and site
 * check. External ones read the token from the incoming request, choosing a parser by content
 * type. Every outcome is an SsoLoginResponse: failures set ErrorMessage, and most of them also set
 * an error redirect.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Token
{
    public class SsoLoginCommandHandler : ICommandHandler<SsoLoginCommand, SsoLoginResponse>
    {
        private readonly ILogger<SsoLoginCommandHandler> _logger;
        private readonly ITokenRepository _repository;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly IKeyStore _keyStore;
        private readonly IConfiguration _configuration;

        public SsoLoginCommandHandler(
            ILogger<SsoLoginCommandHandler> logger,
            ITokenRepository repository,
            ISecurityContextProvider securityContextProvider,
            IKeyStore keyStore,
            IConfiguration configuration)
        {
            _logger = logger;
            _repository = repository;
            _securityContextProvider = securityContextProvider;
            _keyStore = keyStore;
            _configuration = configuration;
        }
        public SsoLoginResponse Handle(SsoLoginCommand command)
        {
            return HandleAsync(command).GetAwaiter().GetResult();
        }

        public async Task<SsoLoginResponse> HandleAsync(SsoLoginCommand command)
        {
            SsoConfiguration config = null;

            // The tenant comes from application configuration, not from the request, and it scopes
            // both the config lookup and the organization lookup.
            var tenantId = _configuration["ApiConfiguration:Tenant"];
            // A null command, a blank ConfigId and a config that is not found all fall through to
            // the same generic refusal; the assignment inside the condition makes config available
            // in the block.
            if (command != null &&
                !string.IsNullOrWhiteSpace(command.ConfigId) &&
                (config = await _repository.GetDalsalixAppSsoConfiguration(command.ConfigId, tenantId)) != null)
            {
                string token = string.Empty;
                var org = await _repository.GetOrganization(config.OrganizationId, tenantId);
                // A missing organization stops the flow before any token is read.
                if (org == null)
                {
                    return GetErrorResponse("Your organization has not been created yet. Please contact your vendor.", config.IsReturnAsResponse);
                }

                #region Internal Token
                if (!config.IsExternal)
                {
                    var context = _securityContextProvider.GetSecurityContext();

                    // Tenant and site must both match the config; a mismatch in either gives the
                    // same message.
                    if (context.TenantId != config.TenantId ||
                           context.SiteId != config.SiteId)
                    {
                        return GetErrorResponse("Your tenant/site id is wrong. Please contact your vendor.", config.IsReturnAsResponse);
                    }

                    token = context.OauthBearerToken;
                }
                #endregion Internal Token
                #region External Token
                else
                {
                    // An external token may come back empty; that is not an error here and later
                    // produces the "Token is not found." response.
                    token = await ProcessExternal(config, command.Request);
                }
                #endregion External Token

                var tokenId = await SetTokenInRedis(config, token);
                // GetResponse turns an empty token id into the error redirect.
                var response = GetResponse(config, tokenId);
                return response;
            }

            return InValidIdOrConfig();
        }


        /// <summary>
        /// The content type is matched by substring, so parameters such as a charset still match.
        /// Form types are checked first, then JSON, then XML; a missing or unknown type yields an
        /// empty token.
        /// </summary>
        private async Task<string> ProcessExternal(SsoConfiguration config, HttpRequest request)
        {
            string token;
            if (request.ContentType == null)
            {
                return string.Empty;
            }
            if (request.ContentType.Contains("multipart/form-data") ||
                        request.ContentType.Contains("application/x-www-form-urlencoded"))
            {
                token = ProcessFromRequest(config, request);
            }
            else if (request.ContentType.Contains("application/json"))
            {
                token = await ProcessAppJsonRequest(config, request);
            }
            else if (request.ContentType.Contains("application/xml"))
            {
                token = await ProcessXmlRequest(request);
            }
            else
            {
                token = string.Empty;
            }

            return token;
        }

        private async Task<string> ProcessAppJsonRequest(SsoConfiguration config, HttpRequest request)
        {
            var body = string.Empty;
            using (StreamReader reader
                   = new StreamReader(request.Body))
            {
                body = await reader.ReadToEndAsync();
            }


            // If the body does not contain the configured property name, the token is empty and
            // the body is not parsed.
            if (!body.Contains(config.PropertyName))
            {
                return string.Empty;
            }

            // The configured name is renamed by text replacement so it binds to AccessToken: a
            // body {"jwt":"abc"} with PropertyName jwt gives "abc".
            var result = JsonSerializer.Deserialize<AccessTokenType>(body.Replace(config.PropertyName, "AccessToken"));
            return result.AccessToken;
        }

        private string ProcessFromRequest(SsoConfiguration config, HttpRequest request)
        {
            // StringValues.ToString gives an empty string when the form field is absent.
            return request.Form[config.PropertyName].ToString();
        }

        private async Task<string> ProcessXmlRequest(HttpRequest request)
        {
            var body = string.Empty;

            using (StreamReader reader
                   = new StreamReader(request.Body))
            {
                body = await reader.ReadToEndAsync();
            }

            // The whole XML body becomes the token as UTF-8 bytes in Base64; no element is
            // extracted.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(body));
        }

        /// <summary>
        /// Returns an empty id for a blank token without touching the key store.
        /// </summary>
        public async Task<string> SetTokenInRedis(SsoConfiguration config, string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                return string.Empty;
            }

            // A fresh GUID per call gives each login its own key, and only this id, never the
            // token, goes into the redirect URL.
            var tokenId = Guid.NewGuid().ToString();
            // The stored JSON holds the token, the config id, and SiteId filled from
            // config.TenantId.
            var data = JsonSerializer.Serialize(new
            {
                Token = token,
                ConfigId = config.ItemId,
                SiteId = config.TenantId
            });

            var result = await _keyStore.AddKeyAsync(tokenId, data);
            _logger.LogInformation("Dalsalix app SSO Token ID ******* " + tokenId);
            // A failed store yields an empty id, which GetResponse turns into the "Token is not
            // found." redirect.
            return result ? tokenId : string.Empty;
        }

        /// <summary>
        /// The message goes both into ErrorMessage and into the errormessage query parameter of a
        /// redirect built on the configured Referer base.
        /// </summary>
        private SsoLoginResponse GetErrorResponse(string message, bool isReturnAsResponse)
        {
            return new SsoLoginResponse
            {
                IsReturnAsResponse = isReturnAsResponse,
                ErrorMessage = message,
                RedirectUrl = _configuration["Referer"] + "/login/ssoerror?success=false&errormessage=" + message
            };
        }

        /// <summary>
        /// With Param "sso" and DefaultRoute "board", the success redirect is
        /// {Referer}/login/sso?success=true&amp;appName=board&amp;tokenId=&lt;id&gt;.
        /// </summary>
        private SsoLoginResponse GetResponse(SsoConfiguration config, string tokenId)
        {
            if (!string.IsNullOrWhiteSpace(tokenId))
            {
                return new SsoLoginResponse
                {
                    IsReturnAsResponse = config.IsReturnAsResponse,
                    RedirectUrl = $"{_configuration["Referer"]}/login/{config.Param}?success=true&appName={config.DefaultRoute}&tokenId={tokenId}"
                };
            }
            else
            {
                return new SsoLoginResponse
                {
                    IsReturnAsResponse = config.IsReturnAsResponse,
                    RedirectUrl = _configuration["Referer"] + "/login/ssoerror?success=false&errormessage=Token is not found.",
                    ErrorMessage = "Token is not found."
                };
            }
        }

        /// <summary>
        /// Unlike the other errors, this response has no redirect URL and always sets
        /// IsReturnAsResponse to true.
        /// </summary>
        private SsoLoginResponse InValidIdOrConfig()
        {
            return new SsoLoginResponse
            {
                IsReturnAsResponse = true,
                ErrorMessage = "You are not allowed. Please contact your vendor."
            };
        }
    }
}
