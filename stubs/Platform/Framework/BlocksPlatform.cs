// Stand-in for the maker's framework library (DalsalixBlocks.Genesis.Framework): one registration of the framework stand-ins for Program.cs.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace DalsalixBlocks.Genesis.Framework.Infrastructure;

public static class BlocksPlatformServiceCollectionExtensions
{
    public static IServiceCollection AddBlocksPlatform(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddHttpContextAccessor();
        services.AddHttpClient();
        services.AddSingleton<ISecurityContextProvider, SecurityContextProvider>();
        services.AddSingleton<IBlocksMongoDbDataContextProvider, BlocksMongoDbDataContextProvider>();
        services.AddSingleton<IRepository, Repository>();
        services.AddSingleton<IServiceClient, ServiceClient>();
        services.AddSingleton<IKeyStore, InMemoryKeyStore>();
        services.AddSingleton<IAppSettings, AppSettings>();
        services.AddSingleton<ITenants, ConfiguredTenants>();
        services.AddSingleton<AccessTokenProvider>();
        return services;
    }
}
