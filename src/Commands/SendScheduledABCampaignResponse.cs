/*
 * Reports only whether execution succeeded, as a settable flag.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public class SendScheduledABCampaignResponse
{
	public bool ExecutionStatus { get; set; }
}
