/*
 * Sets the from-email address for one organization's campaign configuration.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class UpdateCampaignConfigFromEmailCommand
    {
        public string OrganizationId { get; set; }
        public string FromEmail { get; set; }
    }
}
