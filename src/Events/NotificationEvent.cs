/*
 * BlocksEvent subclass whose only data is a string Payload.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Events
{
    public class NotificationEvent : DalsalixBlocks.Genesis.Framework.Bus.Contracts.Event.BlocksEvent
    {
        public string Payload { get; set; }
    }
}
