/*
 * A request naming one discount by id, and a response adding whether it may be used.
 */
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace
{
    public class AvailDiscountCommand
    {
        public string DiscountId { get; set; }
    }

    public class AvailDiscountResponse : CommandResponse
    {
        public bool Allowed { get; set; }
    }
}
