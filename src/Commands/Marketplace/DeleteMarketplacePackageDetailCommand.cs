/*
 * Carries only the id of the package detail to delete, with no checks.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace
{
    public class DeleteMarketplacePackageDetailCommand
    {
        public string PackageId { get; set; }
    }
}
