using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcMarketplace;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace
{
    /// <summary>
    /// Carries the fields of the configuration to create or overwrite, keyed by ItemId.
    /// </summary>
    public class SaveMarketplaceConfigCommand : MarketplaceConfiguration
    {
    }
}
