/*
 * Names a user by ItemId for reactivation.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands.UAM
{
    public class ReactivateUserCommand
    {
        public string ItemId { get; set; }
    }
}
