namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace
{
    /// <summary>
    /// Confirms an initialized payment and the packages it was made for.
    /// </summary>
    public class MarketplaceValidatePaymentCommand
    {
        public string PaymentInitializeId { get; set; }
        public string MarketplaceConfigurationId { get; set; }
        public List<MarketplaceMakePaymentPackage> PaymentInfo { get; set; }
    }
}
