/*
 * Event naming a notification by its id, with a MessageCoRelationId and a success flag.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Events
{
    public class NewUnreadNotification : IEvent
    {
        public string NotificationId { get; set; }
        public string MessageCoRelationId { get; set; }
        public bool Success { get; set; }
    }
}
