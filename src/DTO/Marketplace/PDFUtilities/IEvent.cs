/*
 * Event contract exposing a settable success flag and MessageCoRelationId for matching replies.
 */
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace.PDFUtilities;
 public interface IEvent
{
    bool Success { get; set; }

    string MessageCoRelationId { get; set; }
}
