namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace
{
    /// <summary>
    /// Switches on the features of the given consumption records (plans) for an organization.
    /// </summary>
    public class TurnOnFeatureCommand
    {
        public List<string> PlanIds { get; set; }
        public string PaymentInitializeId { get; set; }
        public string OrganizationId { get; set; }
        public string UserName { get; set; }
    }
}
