/*
 * A single IsRequested flag, false unless set.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Token
{
    public class CheckArcMarketplaceValidityCommand
    {
        public bool IsRequested { get; set; }
    }
}
