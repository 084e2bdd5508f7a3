/*
 * Carries a payment request: the marketplace configuration, each package with its chosen
 * consumption entry, and whether the card is to be remembered.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace
{
    public class MarketplaceMakePaymentCommand
    {
        public string MarketplaceConfigurationId { get; set; }
        public List<MarketplaceMakePaymentPackage> PaymentInfo { get; set; }
        public bool RememberCard { get; set; }
    }

    /// <summary>
    /// One package and the consumption entry chosen in it.
    /// </summary>
    public class MarketplaceMakePaymentPackage
    {
        public string PackageId { get; set; }
        public string ConsumptionId { get; set; }
    }

    /// <summary>
    /// Holds only package ids, without consumption entries.
    /// </summary>
    public class MarketplaceMakePaymentPackageIds
    {
        public List<string> PackageIds { get; set; }
    }
}
