/*
 * Event payload for an auto-renewal change, with a success flag, a MessageCoRelationId, the
 * auto-renewal state and a string-to-string Content map.
 */
using System.Collections.Generic;

namespace Dalsalix.Blocks.Business.Signature.Services.Events
{
    public class ChangingMarketplaceAutoRenewalEvent : IEvent
    {
        public bool Success { get; set; }
        public string MessageCoRelationId { get; set; }
        public bool IsAutoRenewalActive { get; set; }

        public Dictionary<string, string> Content { get; set; }
    }
}
