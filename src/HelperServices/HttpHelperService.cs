/*
 * Sends JSON HTTP requests through IServiceClient and turns each outcome into a (result, error)
 * tuple instead of throwing. The POST overload serializes a payload body, while the GET overload
 * sends an empty JSON body and can return the raw response text. Success yields the deserialized
 * body with an empty error, and a non-success status yields null with "Operation failed". An
 * exception during sending or parsing yields null with the exception message.
 */
using System.Net.Http.Headers;
using System.Text;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.HelperServices;

public class HttpHelperService
{
    private readonly IServiceClient _serviceClient;
    private readonly ILogger<HttpHelperService> _logger;
    
    public HttpHelperService(IServiceClient serviceClient, ILogger<HttpHelperService> logger)
    {
        _serviceClient = serviceClient;
        _logger = logger;
    }

    public async Task<(T, string)> MakeHttpRequest<T>(object payload, string token, string url,
        Dictionary<string, string>? headers = null) where T : class
    {
        using (var request = new HttpRequestMessage(HttpMethod.Post, url))
        {
            using (request.Content = new StringContent(JsonConvert.SerializeObject(payload),Encoding.UTF8,
                       "application/json"))
            {
                // Custom headers are added before the bearer token and outside the try, so an
                // invalid header name throws to the caller rather than becoming an error tuple; a
                // custom Authorization entry is replaced when a token is given.
                if (headers is not null && headers.Count > 0)
                {
                    foreach (var key in headers.Keys)
                    {
                        request.Headers.Add(key, headers[key]);
                    }
                }

                if (!string.IsNullOrWhiteSpace(token))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("bearer", token);
                }

                try
                {
                    var response = await _serviceClient.SendToHttpAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        _logger.LogInformation(response.Content.ReadAsStringAsync().Result);

                        // Deserialization errors land in the catch below; a body of JSON null
                        // gives a null result with an empty error, which reads as success.
                        T res = JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);
                        _logger.LogInformation("Result:  " + JsonConvert.SerializeObject(res));
                        return (res, string.Empty);
                    }
                    else
                    {
                        _logger.LogError("Error: " + response.StatusCode);
                        // Only the status code is logged; the response body is discarded.
                        return ((T)null, "Operation failed");
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("Error: " + JsonConvert.SerializeObject(ex));
                    return ((T)null, ex.Message);
                }
            }
        }
    }


    public async Task<(T, string)> MakeHttpRequest<T>(string token, string url,
        Dictionary<string, string>? headers = null, bool returnContent = false) where T : class
    {
        using (var request = new HttpRequestMessage(HttpMethod.Get, url))
        {
            // A GET still carries an empty application/json body here.
            using (request.Content = new StringContent(string.Empty,Encoding.UTF8,
                       "application/json"))
            {
                if (headers is not null && headers.Count > 0)
                    foreach (var key in headers.Keys)
                    {
                        request.Headers.Add(key, headers[key]);
                    }

                if (!string.IsNullOrWhiteSpace(token))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("bearer", token);
                }

                try
                {
                    var response = await _serviceClient.SendToHttpAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        var jsonString = response.Content.ReadAsStringAsync().Result;
                        _logger.LogInformation(jsonString);

                        // as T yields the text only when T is string and null otherwise; the
                        // second element is the status name such as "OK", not empty, so an
                        // emptiness test does not detect success on this path.
                        if (returnContent)
                            return (jsonString as T, response.StatusCode.ToString());

                        var res = JsonConvert.DeserializeObject<T>(jsonString);
                        _logger.LogInformation("Result:  " + JsonConvert.SerializeObject(res));
                        return (res, string.Empty);
                    }
                    else
                    {
                        _logger.LogError("Error: " + response.StatusCode);
                        return ((T)null, "Operation failed");
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("Error: " + JsonConvert.SerializeObject(ex));
                    return ((T)null, ex.Message);
                }
            }
        }
    }
}
