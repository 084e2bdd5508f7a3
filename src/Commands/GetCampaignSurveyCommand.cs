/*
 * Looks up a campaign survey by a source URL and returns its name and its form definition held as
 * a raw JSON string.
 */
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public class GetCampaignSurveyCommand {
  public string? FromUrl { get; set; }
}

public class GetCampaignSurveyResponse : CommandResponse {
  public CampaignSurveyFormData? Data { get; set; }
}

public class CampaignSurveyFormData {
  public string? Name { get; set; }
  public string? JsonFormData { get; set; }
}
