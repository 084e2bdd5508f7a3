/*
 * An empty interface that declares no members and so requires nothing of implementers.
 */
namespace Dalsalix.Blocks.Business.Signature.Services
{
    public interface IUserProxyService
    {
    }
}
