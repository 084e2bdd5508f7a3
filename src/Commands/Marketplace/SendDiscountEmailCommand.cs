using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace
{
    /// <summary>
    /// One discount email for a user; the template name gets the journey state appended. A
    /// scheduled run carries its ScheduleId so the schedule is removed after it ran.
    /// </summary>
    public class SendDiscountEmailCommand
    {
        public string DiscountId { get; set; }
        public string UserId { get; set; }
        public string EmailTemplate { get; set; }
        public Dictionary<string, string> SubjectDataContext { get; set; }
        public Dictionary<string, string> BodyDataContext { get; set; }
        public bool InitialPromotion { get; set; }
        public string ScheduleId { get; set; }
        public bool ShouldOffload { get; set; }
    }

    public class DiscountEmailSentResponse : CommandResponse
    {
        public bool DiscountAvailable { get; set; }
        public bool EmailSent { get; set; }
    }
}
