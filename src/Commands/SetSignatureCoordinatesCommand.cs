/*
 * For one document, lists where stamps and text fields go, as two separate coordinate arrays.
 */
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcEsignature;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class SetSignatureCoordinatesCommand
    {
        public string DocumentId { get; set; }
        public StampCoordinate[] StampCoordinates { get; set; }
        public TextFieldCoordinate[] TextFieldCoordinates { get; set; }
    }
}
