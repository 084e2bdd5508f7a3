/*
 * Holds string keys that the integration handler factory maps to handlers.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.IntegrationHandlers.Contracts;

public static class IntegrationIdentifiers
{
    public static readonly string InsertFreePackageToMarketplace = "insert-free-package-to-marketplace";
}
