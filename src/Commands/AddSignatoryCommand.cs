/*
 * Links a person to a document as a signatory, with an enterprise role string.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class AddSignatoryCommand
    {
        public string PersonId { get; set; }
        public string DocumentId { get; set; }
        public string SignatoryId { get; set; }
        public string EnterpriseRole { get; set; }
    }
}
