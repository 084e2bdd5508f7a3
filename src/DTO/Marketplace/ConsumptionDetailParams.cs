/*
 * Bundles the marketplace config id, package id and package consumption id with the full package
 * and consumption detail objects for one consumption.
 */
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcMarketplace;

namespace Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace
{
    public class ConsumptionDetailParams
    {
        public string MarketplaceConfigId { get; set; }
        public string PackageId { get; set; }
        public string PackageConsumptionId { get; set; }
        public MarketplacePackageDetail PackageDetail { get; set; }
        public ConsumptionDetail ConsumptionDetail { get; set; }
    }
}
