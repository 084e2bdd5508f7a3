/*
 * Fetches campaign template placeholders as a string-to-string map; the command itself carries no
 * input.
 */
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public class GetCampaignTemplatePlaceholdersCommand {
}

public class GetCampaignTemplatePlaceholdersResponse : CommandResponse {
  public Dictionary<string, string>? Data { get; set; }
}
