/*
 * Data shape for a document: its id, title, workflow instance id, signature class and the list of
 * files to be signed.
 */
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities.Adhoc;

public class AddDocument
{
    public string DocumentId { get; set; }
    public string Title { get; set; }
    public string WorkflowInstanceId { get; set; }
    public string SignatureClass { get; set; }
    public List<FileToBeSigned> FilesToBeSigned { get; set; }
}
