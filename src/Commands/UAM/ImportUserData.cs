namespace Dalsalix.Blocks.Business.Signature.Services.Commands.UAM
{
    /// <summary>
    /// One user row of an import sheet. Every value is text as read from its cell, so the
    /// properties are all strings.
    /// </summary>
    public class ImportUserData
    {
        public string Salutation { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string Language { get; set; }
        public string Role { get; set; }
        public string Features { get; set; }
    }
}
