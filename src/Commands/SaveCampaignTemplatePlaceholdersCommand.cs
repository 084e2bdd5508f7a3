/*
 * Saves a map of template placeholders; Success is computed from Error being null, empty or
 * whitespace and cannot be set on its own.
 */
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public class SaveCampaignTemplatePlaceholdersCommand {
  public Dictionary<string, string>? Placeholders { get; set; }
}

public class SaveCampaignTemplatePlaceholdersResponse : CommandResponse {
  public bool Success => string.IsNullOrWhiteSpace(Error);
  public string? Error { get; set; }
}
