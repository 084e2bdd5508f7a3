/*
 * Self sign-up message naming the organization and the user who signed up.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.DTO
{
    public class SelfSignUpMessageCommand
    {
        public string OrganizationId { get; set; }
        public string UserId { get; set; }
    }
}
