/*
 * Carries only the id of the marketplace configuration to delete, with no checks.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace
{
    public class DeleteMarketplaceConfigCommand
    {
        public string ConfigId { get; set; }
    }
}
