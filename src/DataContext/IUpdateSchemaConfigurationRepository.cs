/*
 * Declares an empty repository interface that gives implementers no members.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.DataContext
{
    public interface IUpdateSchemaConfigurationRepository
    {
    }
}
