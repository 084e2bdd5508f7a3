/*
 * Requests summary figures for one survey by item id: how many were sent, how many responses were
 * recorded, and tallies per option using the OptionResponses type.
 */
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public class GetCampaignSurveySubmissionInfoCommand {
  public string? ItemId { get; set; }
}

public class GetCampaignSurveySubmissionInfoResponse : CommandResponse {
  public long TotalSurveySent { get; set; }
  public long TotalResponsesRecorded { get; set; }
  public List<OptionResponses>? TotalOptionResponses { get; set; }
}
