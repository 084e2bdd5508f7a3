using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace
{
    /// <summary>
    /// Names the discount sources (DiscountSourcesEnum names) to look for offers in.
    /// </summary>
    public class CheckDiscountsCommand
    {
        public string[] Sources { get; set; }
    }

    public class CheckDiscountsResponse : CommandResponse
    {
        public DiscountData[] Discounts { get; set; }
    }

    /// <summary>
    /// One offer; only one of DiscountAmount and DiscountPercentage is set.
    /// </summary>
    public class DiscountData
    {
        public string DiscountId { get; set; }
        public string Type { get; set; }
        public double? DiscountAmount { get; set; }
        public double? DiscountPercentage { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime ValidUntil { get; set; }
    }
}
