/*
 * Form element identified only by a required string Id.
 */
using System.ComponentModel.DataAnnotations;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.FormProcessor
{
    public class FormElement
    {
        [Required] public string Id { get; set; }
    }
}
