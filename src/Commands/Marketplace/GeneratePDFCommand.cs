namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace
{
    /// <summary>
    /// Generates the invoices of the given consumption records (plans).
    /// </summary>
    public class GeneratePDFCommand
    {
        public List<string> PlanIds { get; set; }
        public string PaymentInitializeId { get; set; }
        public string OrganizationId { get; set; }
    }
}
