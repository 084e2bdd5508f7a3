/*
 * Names a campaign by item id and whether its winner is sent.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public class SendAbCampaignCommand
{
	public string? ItemId { get; set; }
	public bool SendWinner { get; set; }
}
