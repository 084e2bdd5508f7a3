/*
 * Event deriving from BlocksEvent that reports whether building PDFs from HTML succeeded, together
 * with MessageCoRelationId, reference data pairs and the output file id.
 */
using DalsalixBlocks.Genesis.Framework.Bus.Contracts.Event;

namespace Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace.PDFUtilities
{
    public class PdfsFromHtmlCreatedEvent : BlocksEvent
    {
        public bool Success { get; set; }
        public string MessageCoRelationId { get; set; }
        public IDictionary<string, string> EventReferenceData { get; set; }
        public string OutputFileId { get; set; }
    }
}
