using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcMarketplace;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace
{
    /// <summary>
    /// Carries the package detail to create or overwrite, keyed by ItemId; the handler compares it
    /// with the stored one as a package detail.
    /// </summary>
    public class SaveMarketplacePackageDetailCommand : MarketplacePackageDetail
    {
    }
}
