/*
 * Identifies the A/B test campaign and organization whose winner is sent.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public class SendWinningABTestCampaignCommand {
  public string? ABTestCampaignId { get; set; }
  public string? OrganizationId { get; set; }
}
