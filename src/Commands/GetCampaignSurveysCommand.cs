/*
 * Paged query for campaign surveys; each returned row carries the survey's form definition as JSON
 * together with its notification and feedback-collection flags, and the response adds a total
 * count.
 */
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public class GetCampaignSurveysCommand {
  public int PageNumber { get; set; }
  /// <summary>
  /// An empty JSON object by default, so no filter criteria apply.
  /// </summary>
  public string Filter { get; set; } = "{}";
  public int PageSize { get; set; } = 10;
}

public class GetCampaignSurveysResponse : CommandResponse {
  public List<CampaignSurveyResponseData>? Data { get; set; }
  public long TotalCount { get; set; }
}

public class CampaignSurveyResponseData {
  public string? ItemId { get; set; }
  public string? Name { get; set; }
  public DateTime CreateDate { get; set; }
  public string? Status { get; set; }
  public string? JsonFormData { get; set; }
  public bool ImmediateNotification { get; set; }
  public bool FeedbackCollectionStatus { get; set; }
}
