/*
 * Carries the outcome of a users import as an event: a success flag, a correlation id, an action
 * type and a list of error messages.
 */
using Dalsalix.Blocks.Business.Signature.Services.Constants;
using Dalsalix.Blocks.Business.Signature.Services.Events;
using System.Collections.Generic;

namespace Services.Events
{
    /// <summary>
    /// With no access modifier, this class is internal to its assembly.
    /// </summary>
    class UsersImportEvent : IEvent
    {
        public bool Success { get; set; }
        public string MessageCoRelationId { get; set; }
        public string ActionType { get; set; }
        public List<string> Errors { get; set; }
    }
}
