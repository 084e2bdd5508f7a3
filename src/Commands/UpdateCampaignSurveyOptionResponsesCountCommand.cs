/*
 * Names the survey item whose option response counts are updated; the response succeeds when Error
 * is null, empty or whitespace.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public class UpdateCampaignSurveyOptionResponsesCountCommand {
  public string? ItemId { get; set; }
}

public class UpdateCampaignSurveyOptionResponsesCountResponse {
  public bool Success => string.IsNullOrWhiteSpace(Error);
  public string? Error { get; set; }
}
