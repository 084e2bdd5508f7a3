/*
 * Names a document and rollout template, and converts to an offload command of identical shape.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class RolloutDocumentCommand
    {
        public string TemplateName { get; set; }
        public string DocumentId { get; set; }

        /// <summary>
        /// Builds a new object with both strings copied, so reassigning a property on one command
        /// leaves the other unchanged.
        /// </summary>
        public OffLoadRolloutDocumentCommand ToOffLoadRolloutDocumentCommand()
        {
            return new OffLoadRolloutDocumentCommand
            {
                DocumentId = DocumentId,
                TemplateName = TemplateName
            };
        }
    }

    public class OffLoadRolloutDocumentCommand
    {
        public string TemplateName { get; set; }
        public string DocumentId { get; set; }
    }
}
