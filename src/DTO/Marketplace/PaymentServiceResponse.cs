/*
 * Carries the outcome of a payment request. It holds identifiers for configuration, summary, plans
 * and payment detail, an int StatusCode with ErrorMessage, and redirect, token and client secret
 * values for continuing the payment.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace
{
    public class PaymentServiceResponse
    {
        public string MarketplaceConfigurationId { get; set; }
        public string SummaryId { get; set; }
        public IEnumerable<string> PlanIds { get; set; }
        public string ErrorMessage { get; set; }
        public string Expiration { get; set; }
        public string PaymentDetailId { get; set; }
        public string RedirectUrl { get; set; }
        public int StatusCode { get; set; }
        public string Token { get; set; }
        public bool UsesTransactionApi { get; set; }
        public string ClientSecret { get; set; }
    }
}
