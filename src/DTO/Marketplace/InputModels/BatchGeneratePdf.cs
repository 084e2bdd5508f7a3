using Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace.PDFUtilities;

namespace Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace.InputModels
{
    /// <summary>
    /// Body of the PDF generator's batch call: one id and the PDFs to create.
    /// </summary>
    public class BatchGeneratePdf
    {
        public BatchGeneratePdf(string messageCoRelationId, List<PdfsFromHtmlUsingTemplateEngine> createFromHtmlCommands)
        {
            MessageCoRelationId = messageCoRelationId;
            CreateFromHtmlCommands = createFromHtmlCommands;
        }

        public string MessageCoRelationId { get; set; }
        public List<PdfsFromHtmlUsingTemplateEngine> CreateFromHtmlCommands { get; set; }
    }
}
