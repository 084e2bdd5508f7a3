/*
 * Holds one password string as the only input for a backup request.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class AddArcBackupCommand
    {
        public string Password { get; set; }
    }
}
