/*
 * Batch of users to move between organizations, each given by Email with OldOrgId and NewOrgId;
 * Payload starts as an empty list, not null.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands.UAM
{
    public class ChangeUsersOrganizationCommand
    {
        public List<UserToSwapOrganization> Payload { get; set; } = new List<UserToSwapOrganization>();
    }

    public class UserToSwapOrganization
    {
        public string Email { get; set; }
        public string OldOrgId { get; set; }
        public string NewOrgId { get; set; }
    }

}
