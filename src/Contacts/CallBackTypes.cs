/*
 * Channels a callback can be delivered through, with fixed values starting at zero.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Contacts;

public enum CallBackTypes
{
    Http = 0,
    MessageBus = 1,
    PushNotification = 2
}
