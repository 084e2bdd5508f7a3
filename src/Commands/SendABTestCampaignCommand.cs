/*
 * Identifies the A/B test campaign to send by its item id.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public class SendABTestCampaignCommand
{
	public string? ItemId { get; set; }
}
