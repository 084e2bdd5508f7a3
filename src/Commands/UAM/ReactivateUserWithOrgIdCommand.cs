/*
 * Names a user by ItemId within an OrganizationId for reactivation.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands.UAM
{
    public class ReactivateUserWithOrgIdCommand
    {
        public string ItemId { get; set; }
        public string OrganizationId { get; set; }
    }
}
