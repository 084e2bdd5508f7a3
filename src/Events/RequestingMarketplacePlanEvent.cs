/*
 * Event with a success flag, a MessageCoRelationId and a string-to-string Content dictionary for
 * the request.
 */
using System.Collections.Generic;

namespace Dalsalix.Blocks.Business.Signature.Services.Events
{
    public class RequestingMarketplacePlanEvent : IEvent
    {
        public bool Success { get; set; }
        public string MessageCoRelationId { get; set; }

        public Dictionary<string, string> Content { get; set; }
    }
}
