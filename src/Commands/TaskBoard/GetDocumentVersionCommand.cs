/*
 * Request for a task's document version, keyed by a non-empty TaskId.
 */
using System.ComponentModel.DataAnnotations;
using Dalsalix.Blocks.Business.Signature.Services.Validations;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.TaskBoard
{
    public class GetDocumentVersionCommand
    {
        [Required, NotNullOrEmpty] public string TaskId { get; set; }
    }
}
