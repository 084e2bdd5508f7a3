namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    /// <summary>
    /// A user found by search key; UserType tells how the user belongs to the organization.
    /// </summary>
    public class UserMatched
    {
        public string UserId { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string UserType { get; set; }
    }
}
