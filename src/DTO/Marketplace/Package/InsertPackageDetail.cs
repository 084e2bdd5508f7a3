namespace Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace.Package
{
    /// <summary>
    /// One package to insert: the feature it grants, its quantity, price and feature detail key.
    /// </summary>
    public class InsertPackageDetail
    {
        public string Name { get; set; }
        public string FeatureName { get; set; }
        public string FeatureId { get; set; }
        public int Quentity { get; set; }
        public string QuantityDescriptionKey { get; set; }
        public double Price { get; set; }
        public string FeatureDetailKey { get; set; }
    }
}
