/*
 * User details for sign-up, including phone, plain-text password and the mail purpose to send.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.DTO
{
    public class SignUpUser
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string Password { get; set; }
        public string MailPurpose { get; set; }
    }
}
