using System.ComponentModel.DataAnnotations;
using Dalsalix.Blocks.Business.Signature.Services.Validations;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Design
{
    /// <summary>
    /// Represents parameters needed to get user default library.
    /// </summary>
    public class GetUserDefaultLibrariesCommand
    {
        /// <summary>
        /// Gets and sets value for email.
        /// </summary>
        [Required, NotNullOrEmpty, Email] public string Email { get; set; }

        /// <summary>
        /// Gets and sets value for grant type.
        /// </summary>
        [Required] public int GrantType { get; set; }
    }
}
