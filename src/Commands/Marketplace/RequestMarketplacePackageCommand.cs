namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace
{
    /// <summary>
    /// A customer's request for one consumption entry of a package; DataContext fills the emails.
    /// </summary>
    public class RequestMarketplacePackageCommand
    {
        public string MarketplaceConfigurationId { get; set; }
        public string MarketplacePackageId { get; set; }
        public string MarketplacePackageConsumptionId { get; set; }
        public RequestDataContext DataContext { get; set; }
    }

    public class RequestDataContext
    {
        public string SenderName { get; set; }
        public string AppName { get; set; }
        public string PackageName { get; set; }
        public string Tenor { get; set; }
        public string OrgName { get; set; }
    }
}
