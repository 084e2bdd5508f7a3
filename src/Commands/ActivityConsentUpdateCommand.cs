/*
 * Carries a meeting detail id and the status string to record for it.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class ActivityConsentUpdateCommand
    {
        public string MeetingStatus { get; set; }
        public string MeetingDetailId { get; set; }
    }
}
