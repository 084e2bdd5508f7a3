/*
 * Admin contact details returned from marketplace calls: email and first and last name.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace
{
    public class AdminInfoResponse
    {
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
