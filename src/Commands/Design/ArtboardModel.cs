/*
 * Carries one artboard's data: a required, non-empty ArtBoardId, plus an optional root frame id,
 * an image given inline as Base64 or by URL, and two model URLs.
 */
using System.ComponentModel.DataAnnotations;
using Dalsalix.Blocks.Business.Signature.Services.Validations;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Design
{
    public class ArtboardModel
    {
        [Required, NotNullOrEmpty] public string ArtBoardId { get; set; }
        public string RootFrameId { get; set; }
        public string ImageBase64 { get; set; }
        public string ImageUrl { get; set; }
        public string InspectorModelUrl { get; set; }
        public string SceneTreeModelUrl { get; set; }
    }
}
