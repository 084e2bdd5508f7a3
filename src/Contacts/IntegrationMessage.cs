/*
 * Describes one outbound HTTP call to run with retries and an optional callback, and converts it
 * to and from UTF-8 JSON bytes. Headers live in one dictionary that the helper methods edit, with
 * every authorization helper working through the same header key. CallBackType, RequiresCallBack
 * and RequiresAuthorization are computed from other fields each time they are read.
 */
using Newtonsoft.Json;
using System.Net;
using System.Text;

namespace Dalsalix.Blocks.Business.Signature.Services.Contacts;
public class IntegrationMessage
{
    /// <summary>
    /// Starts with an empty header map, so the header helpers can add and remove on a new message
    /// without a null check.
    /// </summary>
    public IntegrationMessage()
    {
        HttpHeders = new Dictionary<string, string>();
    }

    public string                    MessageId                       { get; set; }
    public string                    RequestUri                      { get; set; }
    public string                    HttpMethod                      { get; set; }
    public Dictionary<string, string> HttpHeders                      { get; set; }
    public string                    Payload                         { get; set; }
    public int                       MaxRetry                        { get; set; }
    public int                       DelayInMillisecondsBetweenRetries { get; set; }
    public HttpStatusCode            ExpectedStatusCode              { get; set; }
    public HttpStatusCode            DontRetryIfStatusCode           { get; set; }
    public string                    MessageCoRrelationId            { get; set; }
    public string                    CallbackUri                     { get; set; }
    public string                    CallBackQueueName               { get; set; }
    public string                    StateData                       { get; set; }
    public bool                      AllowInvalidServerCertificate   { get; set; }
    public bool                      CallBackThroughPushNotification { get; set; }

    /// <summary>
    /// Picks one callback route in priority order: push notification over a queue name, a queue
    /// name over HTTP. Http is returned even when CallbackUri is blank, so check RequiresCallBack
    /// first.
    /// </summary>
    public CallBackTypes CallBackType
    {
        get
        {
            if (CallBackThroughPushNotification)
                return CallBackTypes.PushNotification;
            if (!string.IsNullOrWhiteSpace(CallBackQueueName))
                return CallBackTypes.MessageBus;
            return CallBackTypes.Http;
        }
    }

    /// <summary>
    /// True when any of the three routes is set; for example a blank CallbackUri with a queue name
    /// still needs a callback.
    /// </summary>
    public bool RequiresCallBack => !string.IsNullOrWhiteSpace(CallbackUri) || !string.IsNullOrWhiteSpace(CallBackQueueName) || CallBackThroughPushNotification;

    public string ContentType { get; set; }

    public void SetAuthorizationHeader(string scheme, string parameter)
    {
        // Compares keys case-insensitively, so an existing "authorization" key also counts, and a
        // second add throws instead of storing two values.
        var hasAuthorizationHeader =
            HttpHeders.Keys.Any(k => k.ToLower().Equals(Constants.Authorization_Header_Key, StringComparison.InvariantCultureIgnoreCase));
        if (hasAuthorizationHeader)
            throw new Exception("Authorization header cannot be added more than once");
        // Example: scheme "Bearer" and parameter "abc" give "Bearer abc".
        var value = $"{scheme} {parameter}";
        HttpHeders.Add(Constants.Authorization_Header_Key, value);
    }

    public void ClearHeaders()
    {
        HttpHeders.Clear();
    }

    public void ClearAuthorizationHeader()
    {
        // Here, in ClearHeaderFor and in RequiresAuthorization the key must match exactly, so a
        // header stored as "authorization" is not removed or detected.
        if (HttpHeders.ContainsKey(Constants.Authorization_Header_Key))
            HttpHeders.Remove(Constants.Authorization_Header_Key);
    }

    public void ClearHeaderFor(string headerName)
    {
        if (HttpHeders.ContainsKey(headerName))
            HttpHeders.Remove(headerName);
    }

    public bool RequiresAuthorization => HttpHeders.ContainsKey(Constants.Authorization_Header_Key);

    /// <summary>
    /// Reverses ToMessageByteArray by decoding UTF-8 and reading the JSON; the JSON literal null
    /// gives a null message.
    /// </summary>
    public static IntegrationMessage CreateFromMessageBytes(byte[] messageBytes)
    {
        var json = Encoding.UTF8.GetString(messageBytes);
        var message = JsonConvert.DeserializeObject<IntegrationMessage>(json);
        return message;
    }

    /// <summary>
    /// Computed properties are written too, but they have no setters, so on reading back they are
    /// recomputed.
    /// </summary>
    public byte[] ToMessageByteArray()
    {
        var messageJson = JsonConvert.SerializeObject(this);
        return Encoding.UTF8.GetBytes(messageJson);
    }

    /// <summary>
    /// Lazily yields one message per blank required field; an empty sequence means MessageId,
    /// HttpMethod and RequestUri are all set.
    /// </summary>
    public IEnumerable<string> Validate()
    {
        if (string.IsNullOrWhiteSpace(MessageId)) yield return "Message id require";
        if (string.IsNullOrWhiteSpace(HttpMethod)) yield return "HttpMethod require";
        if (string.IsNullOrWhiteSpace(RequestUri)) yield return "RequestUri require";
    }
}
