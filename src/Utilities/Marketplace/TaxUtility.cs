using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcMarketplace;

namespace Dalsalix.Blocks.Business.Signature.Services.Utilities.Marketplace
{
    /// <summary>
    /// Chooses the tax rate used for marketplace amounts.
    /// </summary>
    public static class TaxUtility
    {
        /// <summary>
        /// Retrieves the previously saved tax rate of the first package detail, falling back to 7.7 when it has none.
        /// Without package details, the given tax amount is returned.
        /// </summary>
        public static double ResolveTaxRate(List<MarketplacePackageDetail> packageDetails, double taxAmount)
        {
            try
            {
                // A null or empty list leaves the given amount untouched.
                if (packageDetails != null && packageDetails.Any())
                {
                    var packageDetail = packageDetails.FirstOrDefault();
                    // When the first detail has no consumption details or no rate, 7.7 replaces
                    // the given amount, even a non-zero one.
                    taxAmount = packageDetail?.ConsumptionDetails?.FirstOrDefault()?.TaxInPercentage ?? 7.7;
                }
                return taxAmount;
            }
            catch
            {
                // The assignment is the last step, so a failure returns the original amount.
                return taxAmount;
            }
        }
    }
}
