/*
 * Carries a survey source URL to check; the response counts as successful when Error is null,
 * empty or whitespace.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public class CheckCampaignSurveySubmissionCommand {
  public string? FromUrl { get; set; }
}

public class CheckCampaignSurveySubmissionResponse {
  public bool Success => string.IsNullOrWhiteSpace(Error);
  public string? Error { get; set; }
}
