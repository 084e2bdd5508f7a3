/*
 * Checks a user's status from a LinkId within an OrganizationId; the response reports Success plus
 * string Errors.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands.UAM
{
    public class CheckUserStatusCommand
    {
        public string LinkId { get; set; }
        public string OrganizationId { get; set; }
    }

    public class CheckUserStatusResponse
    {
        public bool Success { get; set; }
        public string[] Errors { get; set; }
    }
}
