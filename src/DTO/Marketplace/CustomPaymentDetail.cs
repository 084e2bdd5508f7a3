/*
 * Payment result for a marketplace purchase: authorization flag, transaction id, card number and
 * payment method.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace
{
    public class CustomPaymentDetail
    {
        public string ItemId { get; set; }
        public bool IsPaymentAuthorized { get; set; }
        public string TransactionId { get; set; }
        public string CardNumber { get; set; }
        public string PaymentMethod { get; set; }
    }
}
