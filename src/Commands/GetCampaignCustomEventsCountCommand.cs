/*
 * Asks for custom event counts for one campaign and media id; the response lists one count per
 * event source.
 */
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public class GetCampaignCustomEventsCountCommand {
  public string? CampaignId { get; set; }
  public string? MediaId { get; set; }
}

public class GetCampaignCustomEventsCountResponse : CommandResponse {
  public List<CampaignCustomEventCount>? Data { get; set; }
}

public class CampaignCustomEventCount {
  public string? EventSource { get; set; }
  public long EventCount { get; set; }
}
