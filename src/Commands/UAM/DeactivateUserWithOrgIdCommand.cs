/*
 * Names a user by ItemId within a given OrganizationId for deactivation.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands.UAM
{
    public class DeactivateUserWithOrgIdCommand
    {
        public string OrganizationId { get; set; }
        public string ItemId { get; set; }
    }
}
