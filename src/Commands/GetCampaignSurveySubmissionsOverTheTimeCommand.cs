/*
 * Requests survey submission counts between two date-times, with a chart view name and a JSON
 * filter; the response returns a list of counts, each tied to its own from and to bounds.
 */
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public class GetCampaignSurveySubmissionsOverTheTimeCommand {
  public string? ChartView { get; set; }
  public DateTime FromDateTime { get; set; }
  public DateTime ToDateTime { get; set; }
  public string? Filter { get; set; } = "{}";
}

public class GetCampaignSurveySubmissionsOverTheTimeResponse : CommandResponse {
  public List<CampaignSurveySubmissionsOverTheTimeData>? Data { get; set; }
}

public class CampaignSurveySubmissionsOverTheTimeData {
  public DateTime FromDateTime { get; set; }
  public DateTime ToDateTime { get; set; }
  public long Count { get; set; }
}
