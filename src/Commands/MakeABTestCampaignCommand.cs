/*
 * Inherits the send command's single ItemId unchanged and adds nothing.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public class MakeABTestCampaignCommand : SendABTestCampaignCommand {
}
