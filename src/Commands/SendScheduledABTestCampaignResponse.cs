/*
 * Success holds exactly when no non-blank Error message is set.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public class SendScheduledABTestCampaignResponse {
  public bool Success => string.IsNullOrWhiteSpace(Error);
  public string? Error { get; set; }
}
