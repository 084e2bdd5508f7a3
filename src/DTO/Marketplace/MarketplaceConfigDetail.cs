/*
 * License details from a marketplace config: licensed app name, feature id, expiry time and
 * quantity.
 */
using System;

namespace Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace
{
    public class MarketplaceConfigDetail
    {
        public string LicenseAppName { get; set; }
        public string LicenseFeatureId { get; set; }
        public DateTime ExpiredOn { get; set; }
        public int Quantity { get; set; }
    }
}
