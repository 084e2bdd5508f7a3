/*
 * Forwards a caller-supplied request to a UILM service endpoint, authenticating with a token
 * obtained through the client-credentials grant. HandleAsync validates the command, loads the
 * stored config named by ConfigId, and passes it to GetTokenByClientCredential, which uses its
 * client id, secret and site name. The target URL is built from the Microservice_Base_Url and
 * UILM_Version settings plus the command's Path. The payload is sent as JSON with a bearer header
 * through IServiceClient, which carries the token call too. On success the raw response body is
 * returned; otherwise an anonymous object with Success = false is.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Adhoc;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using FluentValidation.Results;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class ExternalUILMCommandHandler : ICommandHandler<ExternalUILMCommand, object>
    {
        private readonly ILogger<ExternalUILMCommandHandler> _logger;
        private readonly ExternalUILMValidator _validator;
        private readonly IUILMRepository _uILMRepository;
        /// <summary>
        /// Sends both the token request and the forwarded request.
        /// </summary>
        private readonly IServiceClient _serviceClient;
        private readonly IConfiguration _configuration;

        public ExternalUILMCommandHandler(ILogger<ExternalUILMCommandHandler> logger
            , ExternalUILMValidator validator
            , IUILMRepository uILMRepository
            , IServiceClient serviceClient
            , IConfiguration configuration)
        {
            _logger = logger;
            _validator = validator;
            _uILMRepository = uILMRepository;
            _serviceClient = serviceClient;
            _configuration = configuration;
        }

        /// <summary>
        /// The result is either a string holding the response body or an anonymous object with
        /// Success = false, so callers must check its runtime type.
        /// </summary>
        public async Task<object?> HandleAsync(ExternalUILMCommand command)
        {
            _logger.LogInformation($"{System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!.FullName} - {System.Reflection.MethodBase.GetCurrentMethod()!.Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
            // A validation failure returns only Success = false, without the validator's messages.
            ValidationResult validations = await _validator.ValidateAsync(command);

            if (validations.IsValid == false)
            {
                return new 
                { 
                    Success = false
                };
            }

            var config = await _uILMRepository.GetArcUILMConfig(command.ConfigId);

            // The config loaded above supplies the credentials and the Referer for the token
            // request.
            var tokenResponse = await GetTokenByClientCredential(config);

            // GetTokenByClientCredential signals a failed token call with an empty string, which
            // this check catches.
            if (string.IsNullOrWhiteSpace(tokenResponse))
            {
                string errorMessage = "Token Error: Cannot create token by client credential";
                _logger.LogError(errorMessage);
                return new
                {
                    Success = false
                };
            }

            HttpMethod httpMethod;

            // Only VERB.Get maps to GET; every other verb value is sent as POST.
            if (command.Verb == VERB.Get)
                httpMethod = HttpMethod.Get;
            else
                httpMethod = HttpMethod.Post;

            // With base B, version V and Path P the target is B/api/uilm/V/P, so Path is appended
            // as given.
            var url = $"{_configuration["Microservice_Base_Url"]}/api/uilm/{_configuration["UILM_Version"]}/{command.Path}";

            using var request = new HttpRequestMessage(httpMethod, url);
            HttpContent? httpContent;

            // The payload is always attached as a UTF-8 JSON body, whichever verb was chosen; the
            // using block disposes the content once the response has been handled.
            using (httpContent = new StringContent(command.Payload!, Encoding.UTF8, "application/json"))
            {
                request.Content = httpContent;

                // The scheme is written as "bearer" followed by the raw access token.
                request.Headers.Authorization = new AuthenticationHeaderValue("bearer", tokenResponse);

                try
                {
                    var response = _serviceClient.SendToHttpAsync(request).Result;

                    // Only a 2xx status counts as success, and the body is returned as text
                    // without being parsed.
                    if (response.IsSuccessStatusCode == true)
                    {
                        return response.Content.ReadAsStringAsync().Result;
                    }
                    else
                    {
                        _logger.LogError($"Response Error: {response.StatusCode}");

                        // An error status returns the HttpResponseMessage itself inside the
                        // result, next to Success = false.
                        return new
                        {
                            Success = false,
                            Response = response
                        };
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Posts a form-encoded client_credentials grant to B/{Identity_Version}/identity/token and
        /// returns the access_token from the JSON reply, or an empty string when the status is not
        /// a success.
        /// </summary>
        private async Task<string> GetTokenByClientCredential(ArcUILMConfig config)
        {
            var tokenEndpointUrl = $"{_configuration["Microservice_Base_Url"]}/{_configuration["Identity_Version"]}/identity/token";
            var tokenRequestParameters = new Dictionary<string, string>
            {
                { "grant_type", "client_credentials" },
                { "client_id", config.ClientId },
                { "client_secret", config.ClientSecret }
            };

            using var request = new HttpRequestMessage(HttpMethod.Post, tokenEndpointUrl)
            {
                Content = new FormUrlEncodedContent(tokenRequestParameters),
            };

            // new Uri requires SiteName to be an absolute URI; anything else throws
            // UriFormatException before the request is sent.
            request.Headers.Referrer = new Uri(config.SiteName);

            using var tokenResponse = await _serviceClient.SendToHttpAsync(request);

            if (tokenResponse.IsSuccessStatusCode == false)
            {
                var tokenErrorResponse = await tokenResponse.Content.ReadAsStringAsync();
                // The logged parameters leave out the client_secret entry, so only grant_type and
                // client_id appear with the error body.
                _logger.LogError(
                    $"Error invoking token endpoint: {request.RequestUri.AbsoluteUri} " +
                    $"with parameters: {JsonConvert.SerializeObject(tokenRequestParameters.Where(p => p.Key != "client_secret").ToDictionary(p => p.Key, p => p.Value))}.\r\n" +
                    $"Response: {tokenErrorResponse}");

                return string.Empty;
            }

            // The success body is read into TokenResponse, and only its access_token field is
            // used.
            var tokenResponseObj = JsonConvert.DeserializeObject<TokenResponse>(await tokenResponse.Content.ReadAsStringAsync());
            return tokenResponseObj.access_token;
        }
    }
}
