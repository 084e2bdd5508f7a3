/*
 * Identifies one layer by artboard, group and layer id, and gives it a new Name; all four strings
 * are marked Required.
 */
using System.ComponentModel.DataAnnotations;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Design
{
    public class UpdateLayerNamesCommand
    {
        [Required] public string ArtboardId { get; set; }
        [Required] public string GroupId { get; set; }
        [Required] public string LayerId { get; set; }
        [Required] public string Name { get; set; }
    }
}
