/*
 * Serializes events to JSON and passes them to NotificationHelper as notification tuples, either
 * for a filter-based receiver or for the calling user. Both paths name the notification after the
 * event's runtime type and reject JSON longer than the shared 190-character limit before sending.
 * They differ only in the receiver type string and the added user id.
 */
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Events;

using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.HelperServices;

public class EventPublisher
{
    private readonly IServiceClient _serviceClient;
    private readonly NotificationHelper notificationHelper;
    private readonly ISecurityContextProvider _securityContextProvider;
    /// <summary>
    /// Static, so every instance shares this limit; it counts characters of the serialized JSON,
    /// not bytes.
    /// </summary>
    private static int allowedCharactersOnResponseThreshold = 190;
    public EventPublisher(
        IServiceClient serviceClient,
        NotificationHelper notificationHelper,
        ISecurityContextProvider securityContextProvider)
    {
        _serviceClient = serviceClient;
        this.notificationHelper = notificationHelper;
        _securityContextProvider = securityContextProvider;
    }
    public async Task PublishFilterSpecificEventAsync<T>(T @event) where T : IEvent
    {
        var eventName = @event.GetType().Name;

        // One receiver entry: the event name twice plus the event's correlation id.
        var listNotificationReceiverEntityInformation =
            new[] { (eventName, eventName, @event.MessageCoRelationId) };
        var responseValue = JsonConvert.SerializeObject(@event);

        // Over-length events throw ArgumentException and nothing is sent: 191 characters fails,
        // 190 passes.
        if (responseValue.Length > allowedCharactersOnResponseThreshold)
        {
            throw new ArgumentException(
                $"Length of notification response value is higher than {allowedCharactersOnResponseThreshold}. {responseValue.Length}");
        }

        var notificationInfo =
            (eventName, listNotificationReceiverEntityInformation, "FilterSpecificReceiverType",
                responseValue);
        await notificationHelper.SendNotification(notificationInfo);
    }

    public async Task PublishUserSpecificEventAsync<T>(T @event) where T : IEvent
    {
        var eventName = @event.GetType().Name;
        var listNotificationReceiverEntityInformation =
            new[] { (eventName, eventName, @event.MessageCoRelationId) };
        var responseValue = JsonConvert.SerializeObject(@event);
        if (responseValue.Length > allowedCharactersOnResponseThreshold)
        {
            throw new ArgumentException(
                $"Length of notification response value is higher than {allowedCharactersOnResponseThreshold}. {responseValue.Length}");
        }
        // Read at publish time, so the user id is that of the current caller rather than anything
        // carried by the event.
        var securityContext = _securityContextProvider.GetSecurityContext();
        var notificationInfo = (eventName, listNotificationReceiverEntityInformation, "UserSpecificReceiverType", securityContext.UserId,
            responseValue);
        await notificationHelper.SendNotification(notificationInfo);
    }
}
