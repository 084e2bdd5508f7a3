namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Campaign;

public class CampaignAnalyticsCommand
{
    public string CampaignId { get; set; }
}

/// <summary>
/// Snapshot of a campaign's delivery counters, stored as JSON on the campaign; DateTime is when it
/// was taken.
/// </summary>
public class CampaignAnalytics
{
    public long Selected { get; set; }
    public long Send { get; set; }
    public long Reject { get; set; }
    public long Delivery { get; set; }
    public long Bounce { get; set; }
    public long Complaint { get; set; }
    public long Click { get; set; }
    public long Open { get; set; }
    public long RenderingFailure { get; set; }
    public long RenderingSuccess { get; set; }
    public long Unsubscribed { get; set; }
    public long Sent { get; set; }
    public long UnSent { get; set; }
    public long Sending { get; set; }
    public DateTime DateTime { get; set; }
}
