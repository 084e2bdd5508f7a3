/*
 * Declares a notifier that sends a dynamically typed payload and returns the raw HTTP response,
 * plus receiver-type codes fixed at 0 to 3.
 */
using System.Net.Http;
using System.Threading.Tasks;


namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Services;

public interface INotifierService
{
    Task<HttpResponseMessage> NotifyAsync(dynamic payload);
}

public enum NotificationReceiverTypes
{
    NoReceiverType = 0,
    BroadcastReceiverType = 1,
    UserSpecificReceiverType = 2,
    FilterSpecificReceiverType = 3
}
