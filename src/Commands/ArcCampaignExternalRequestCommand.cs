/*
 * Names one item by id; the paired response reports whether execution succeeded.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class ArcCampaignExternalRequestCommand
    {
        public string ItemId { get; set; }
    }

    public class SendScheduledCampaignResponse
    {
        public bool ExecutionStatus { get; set; }
    }
}
