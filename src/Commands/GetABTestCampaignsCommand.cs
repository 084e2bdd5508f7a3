/*
 * Paged query for A/B test campaigns and its response; the response extends the framework's
 * command response with one page of campaign rows and a total count.
 */
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public class GetABTestCampaignsCommand {
  public int PageNumber { get; set; }
  /// <summary>
  /// An empty JSON object, meaning no filter criteria unless the caller sets some.
  /// </summary>
  public string Filter { get; set; } = "{}";
  public int PageSize { get; set; } = 10;
  public string SortOrder { get; set; } = "DESC";
  public string OrderBy { get; set; } = "CreateDate";
}

public class GetABTestCampaignsResponse : CommandResponse {
  public List<ABTestCampaignResponse>? Data { get; set; }
  public long TotalCount { get; set; }
}

public class ABTestCampaignResponse {
  public string? ItemId { get; set; }
  public string? Name { get; set; }
  public DateTime CreateDate { get; set; }
  public string? Status { get; set; }
  public string? WorkflowInstance { get; set; }
  public string? Type { get; set; }
  public string? CampaignActionType { get; set; }
}
