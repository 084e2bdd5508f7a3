/*
 * Declares an empty service class whose only member is a parameterless constructor, so it has no
 * behavior.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.DomainServices
{
    public class CreateFactoryOfficeTorveraService
    {
        public CreateFactoryOfficeTorveraService()
        {
        }
    }
}
