/*
 * Marketplace package description: region, app, main and sub feature ids and name, with an array
 * of priced consumption options defined in the second class below.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace
{

    public class MarketplacePackageDetailsResponse
    {
        public object Region { get; set; }
        public string AppName { get; set; }
        public string MainFeatureId { get; set; }
        public string FeatureId { get; set; }
        public string Name { get; set; }
        public PackageDetailsConsumptionDetails[] ConsumptionDetails { get; set; }
    }
}

namespace Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace
{
    public class PackageDetailsConsumptionDetails
    {
        public string ConsumptionDetailsKey { get; set; }
        public int Quantity { get; set; }
        public string QuantityDescriptionKey { get; set; }
        /// <summary>
        /// Price and tax percentage are stored separately as doubles, and nothing here combines
        /// them into a total.
        /// </summary>
        public double Price { get; set; }
        public double TaxInPercentage { get; set; }
    }
}
