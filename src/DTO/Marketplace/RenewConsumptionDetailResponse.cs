/*
 * Pairs a consumption detail with IsExecuted, which starts false and stays false until it is set.
 */
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcMarketplace;

namespace Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace
{
    public class RenewConsumptionDetailResponse
    {
        public bool IsExecuted { get; set; } = false;
        public MarketplaceConsumptionDetail MarketplaceConsumptionDetail { get; set; }
    }
}
