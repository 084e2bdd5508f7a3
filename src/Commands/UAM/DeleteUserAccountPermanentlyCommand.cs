/*
 * Names the user to delete permanently, with a free-text Remark.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands.UAM
{
    public class DeleteUserAccountPermanentlyCommand
    {
        public string UserId { get; set; }
        public string Remark { get; set; }
    }
}
