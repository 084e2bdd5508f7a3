/*
 * Event with a success flag, a MessageCoRelationId and a single string Content.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Events
{
    internal class PerformAggregatedEsignatureEvent : IEvent
    {
        public bool Success { get; set; }
        public string MessageCoRelationId { get; set; }
        public string Content { get; set; }
    }
}
