/*
 * Result of an external sign-up, holding the created organization id or an error text.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.DTO
{
    public class SignupToDalsalixAppFromExteranlSourceResponse
    {
        public string OrganizationId { get; set; }

        /// <summary>
        /// Success is derived from Error, so null, empty or whitespace-only text such as " " counts
        /// as success, and any visible text counts as failure.
        /// </summary>
        public bool Success => string.IsNullOrWhiteSpace(Error);
        public string Error { get; set; }
    }
}
