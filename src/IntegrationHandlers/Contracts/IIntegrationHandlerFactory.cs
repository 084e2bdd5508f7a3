/*
 * Maps an event name to its integration handler, and a null result is treated as unhandled.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.IntegrationHandlers.Contracts;

public interface IIntegrationHandlerFactory
{
    IIntegrationHandler GetHandler(string eventName);
}
