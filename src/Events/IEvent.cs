/*
 * Event contract exposing a settable success flag and MessageCoRelationId.
 */
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Events;
 public interface IEvent
{
    bool Success { get; set; }

    string MessageCoRelationId { get; set; }
}
