/*
 * Names a user for an activation email, with a force-send flag.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class ActivationEmailCommand
    {
        public string UserId { get; set; }
        public bool ForceSend { get; set; }
    }
}
