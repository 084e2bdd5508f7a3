/*
 * One package line for consumption: the feature it grants, its expiry time and quantity.
 */
using System;

namespace Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace
{
    public class ConsumptionPackageDetail
    {
        public string FeatureId { get; set; }
        public DateTime ExpiredOn { get; set; }
        public int Quantity { get; set; }
    }
}
