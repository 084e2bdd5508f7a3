/*
 * Same shape as EnableCampaignCommand, as a separate type with no added members.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class SignUpConfirmationCommand : EnableCampaignCommand
    {
    }
}
