/*
 * Holds a payment description and the two URLs for the successful and failed outcomes.
 */
using DalsalixBlocks.Entities.Series.Two.IdentityModels;

namespace Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace
{
    public class PaymentServiceBasicInformation
    {
        public string Description { get; set; }

        public string SuccessUrl { get; set; }

        public string FailedUrl { get; set; }
    }
}
