/*
 * Names a user by UserId for deactivation, with a Tags array.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands.UAM
{
    public class DeactivateUserCommand
    {
        public string UserId { get; set; }
        public string[] Tags { get; set; }

    }
}
