/*
 * Handles one integration event payload passed as a string.
 */
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.IntegrationHandlers.Contracts;

public interface IIntegrationHandler
{
    Task Handle(string IIntegrationHandlerCommand);
}
