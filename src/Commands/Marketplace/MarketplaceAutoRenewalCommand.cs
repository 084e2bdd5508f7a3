/*
 * Holds an item id and whether auto-renewal is switched on or off.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace
{
    public class MarketplaceAutoRenewalCommand
    {
        public string ItemId { get; set; }
        public bool IsAutoRenwalActive { get; set; }
    }
}
