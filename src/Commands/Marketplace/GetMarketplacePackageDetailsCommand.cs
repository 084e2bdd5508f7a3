/*
 * Carries a main feature id and a name as plain strings, with no validation.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace
{
    public class GetMarketplacePackageDetailsCommand
    {
        public string MainFeatureId { get; set; }
        public string Name { get; set; }
    }
}
