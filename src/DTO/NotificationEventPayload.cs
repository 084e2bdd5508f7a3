/*
 * Key and value pair carried as a notification event's response payload.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.DTO
{
    public class NotificationEventPayload
    {
        public string ResponseValue { get; set; }
        public string ResponseKey { get; set; }
    }
}
