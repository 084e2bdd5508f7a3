/*
 * Asks about one OrganizationId and returns Success together with a RalnovoMarketplaceInfo under
 * RalnovoMarketplaceAction.
 */
using Dalsalix.Blocks.Business.Signature.Services.DTO.Token;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Token
{
    public class RalnovoMarketplaceActionCommand
    {
        public string OrganizationId { get; set; }
    }

    public class RalnovoMarketplaceActionResponse
    {
        public bool Success { get; set; }
        public RalnovoMarketplaceInfo RalnovoMarketplaceAction { get; set; }
    }
}
