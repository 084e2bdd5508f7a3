/*
 * Carries a payment detail id, an int status code and an error message.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace
{
    public class RecurringPaymentResponse
    {
        public string PaymentDetailId { get; set; }
        public int StatusCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
