/*
 * Names an organization and an item for marketplace package details.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class InsertMarketplacePackageDetailsForExternalCommand
    {
        public string OrganizationId { get; set; }
        public string ItemId { get; set; }
    }
}
