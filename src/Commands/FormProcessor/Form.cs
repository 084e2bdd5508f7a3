using System.ComponentModel.DataAnnotations;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.FormProcessor
{
    public class Form
    {
        [Required] public string Id { get; set; }
    }
}
