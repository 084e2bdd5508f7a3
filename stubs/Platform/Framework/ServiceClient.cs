// Stand-in for the maker's framework library (DalsalixBlocks.Genesis.Framework): the service client (queues, exchanges, HTTP), written from the callers in src/.
using System.Net.Http.Headers;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace DalsalixBlocks.Genesis.Framework.Infrastructure;

public interface IServiceClient
{
    T SendToQueue<T>(string queueName, object message, SecurityContext securityContext = null, int maxRetry = 0, TimeSpan delayBetweenRetries = default);
    T SendToExchange<T>(string exchangeName, object message, SecurityContext securityContext = null);
    Task<HttpResponseMessage> SendToHttpAsync(HttpRequestMessage request);
    Task<T> SendToHttpAsync<T>(HttpMethod method, string baseUri, string version, string path, object payload, string bearerToken);
}

/// <summary>
/// A message to one of this service's own queues (setting ApiConfiguration:OwnQueues) is dispatched in process to the
/// handler of its type, as the worker would on receipt; a message to any other queue or exchange is logged.
/// </summary>
public class ServiceClient : IServiceClient
{
    private static readonly string[] DefaultOwnQueues = { "SignatureBusinessQueue", "Signature.Business.Notification", "Signature.Business.Marketplace" };
    private readonly IServiceProvider _serviceProvider;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<ServiceClient> _logger;
    private readonly string[] _ownQueues;

    public ServiceClient(IServiceProvider serviceProvider, IHttpClientFactory httpClientFactory, IConfiguration configuration, ILogger<ServiceClient> logger)
    {
        _serviceProvider = serviceProvider;
        _httpClientFactory = httpClientFactory;
        _logger = logger;
        var ownQueues = configuration.GetSection("ApiConfiguration:OwnQueues").Get<string[]>();
        _ownQueues = ownQueues is { Length: > 0 } ? ownQueues : DefaultOwnQueues;
    }

    public T SendToQueue<T>(string queueName, object message, SecurityContext securityContext = null, int maxRetry = 0, TimeSpan delayBetweenRetries = default)
        => Send<T>(queueName, message, securityContext);

    public T SendToExchange<T>(string exchangeName, object message, SecurityContext securityContext = null)
        => Send<T>(exchangeName, message, securityContext);

    private T Send<T>(string queueName, object message, SecurityContext securityContext)
    {
        var json = JsonConvert.SerializeObject(message);
        var registry = (HandlerRegistry)_serviceProvider.GetService(typeof(HandlerRegistry));
        var handlerInterface = message == null || !_ownQueues.Contains(queueName) ? null
            : registry?.Find(typeof(ICommandHandler<,>), message.GetType()) ?? registry?.Find(typeof(IEventHandler<,>), message.GetType());
        if (handlerInterface == null)
        {
            _logger.LogInformation("Message to {QueueName} (not dispatched here): {Message}", queueName, json);
            return Sent<T>();
        }
        _logger.LogInformation("Message to {QueueName} dispatched in process: {Message}", queueName, json);
        try
        {
            var result = Task.Run(() =>
            {
                if (securityContext != null) SecurityContextProvider.Use(securityContext);
                return HandlerRegistry.InvokeAsync(_serviceProvider, handlerInterface, HandlerRegistry.Receive(json, message.GetType()));
            }).GetAwaiter().GetResult();
            return result is T value ? value : Sent<T>();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Handling the message to {QueueName} failed", queueName);
            return Sent<T>();
        }
    }

    /// <summary>What the sender gets back for a message handed over: true, or an OK response.</summary>
    private static T Sent<T>()
    {
        if (typeof(T) == typeof(bool)) return (T)(object)true;
        if (typeof(T) == typeof(CommandResponse)) return (T)(object)new CommandResponse();
        return default;
    }

    public Task<HttpResponseMessage> SendToHttpAsync(HttpRequestMessage request)
        => _httpClientFactory.CreateClient().SendAsync(request);

    public Task<T> SendToHttpAsync<T>(HttpMethod method, string baseUri, string version, string path, object payload, string bearerToken)
        => HttpSending.SendAsync<T>(_httpClientFactory.CreateClient(), method, baseUri, version, path, payload, bearerToken);
}

internal static class HttpSending
{
    /// <summary>Sends payload as JSON to {baseUri}/{version}/{path} with the bearer token and reads the JSON answer as T.</summary>
    public static async Task<T> SendAsync<T>(HttpClient client, HttpMethod method, string baseUri, string version, string path, object payload, string bearerToken)
    {
        var uri = string.Join("/", new[] { baseUri, version, path }.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim('/')));
        using var request = new HttpRequestMessage(method, uri);
        if (payload != null) request.Content = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");
        if (!string.IsNullOrWhiteSpace(bearerToken)) request.Headers.Authorization = new AuthenticationHeaderValue("bearer", bearerToken);
        using var response = await client.SendAsync(request);
        var content = await response.Content.ReadAsStringAsync();
        var result = string.IsNullOrWhiteSpace(content) ? default : JsonConvert.DeserializeObject<T>(content);
        if (typeof(T) == typeof(CommandResponse))
        {
            var commandResponse = (CommandResponse)(object)result ?? new CommandResponse();
            commandResponse.HttpStatusCode = response.StatusCode;
            commandResponse.RequestUri = uri;
            return (T)(object)commandResponse;
        }
        return result;
    }
}
