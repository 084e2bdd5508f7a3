/*
 * Paged, searchable query over survey submissions; each returned row links the submitted JSON
 * answers to campaign, form and lead ids plus the lead's first and last name, with a total count
 * beside the page.
 */
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public class GetCampaignSurveySubmissionsCommand {
  public int PageNumber { get; set; }
  /// <summary>
  /// Empty by default, meaning no search term is applied.
  /// </summary>
  public string SearchKey { get; set; } = "";
  public string Filter { get; set; } = "{}";
  public int PageSize { get; set; } = 10;
}

public class GetCampaignSurveySubmissionsResponse : CommandResponse {
  public List<CampaignSurveySubmissionResponseData>? Data { get; set; }
  public long TotalCount { get; set; }
}

public class CampaignSurveySubmissionResponseData {
  public string? CampaignId { get; set; }
  public string? CampaignSurveyFormId { get; set; }
  public string? LeadId { get; set; }
  public string? JsonResponseData { get; set; }
  public string? FirstName { get; set; }
  public string? LastName { get; set; }
}
