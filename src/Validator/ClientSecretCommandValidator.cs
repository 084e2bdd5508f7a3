/*
 * Holds an empty class with no rules that does not derive from AbstractValidator.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class ClientSecretCommandValidator
    {
        public ClientSecretCommandValidator()
        {
        }
    }
}
