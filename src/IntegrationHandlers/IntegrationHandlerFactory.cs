/*
 * Maps integration event names to handler instances. Handlers are built once in the constructor
 * through ActivatorUtilities, so every lookup on a factory returns the same handler object. Their
 * constructor dependencies are resolved from the provider given at construction.
 */
using Microsoft.Extensions.DependencyInjection;
using Dalsalix.Blocks.Business.Signature.Services.IntegrationHandlers.Contracts;
using Dalsalix.Blocks.Business.Signature.Services.IntegrationHandlers.Handlers;

namespace Dalsalix.Blocks.Business.Signature.Services.IntegrationHandlers;

public class IntegrationHandlerFactory : IIntegrationHandlerFactory
{
    public IServiceProvider _serviceProvider;
    public Dictionary<string, IIntegrationHandler> dictionary;
    public IntegrationHandlerFactory(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        dictionary = new Dictionary<string, IIntegrationHandler>
        {
            { IntegrationIdentifiers.InsertFreePackageToMarketplace,ActivatorUtilities.CreateInstance<InsertFreePackageToMarketplaceHandlers>(_serviceProvider) }
        };
    }
    public IIntegrationHandler GetHandler(string eventName)
    {
        
        // Unknown names, matched case-sensitively, return null rather than throwing.
        if (!dictionary.ContainsKey(eventName))
            return null;

        return dictionary[eventName];
    }
}
