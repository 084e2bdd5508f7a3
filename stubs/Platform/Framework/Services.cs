// Stand-in for the maker's framework library (DalsalixBlocks.Genesis.Framework): key store, app settings, tenants, row-level security and HTTP service, written from the callers in src/.
using System.Collections.Concurrent;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;

namespace DalsalixBlocks.Genesis.Framework.Infrastructure
{
    public interface IKeyStore
    {
        Task<bool> AddKeyAsync(string key, string value);
        bool AddKeyWithExprity(string key, string value, long expiryInSeconds);
        Task<bool> AddKeyWithExprityAsync(string key, string value, long expiryInSeconds);
        Task<string> GetValueAsync(string key);
        bool KeyExists(string key);
        Task<bool> RemoveKeyAsync(string key);
    }

    /// <summary>In-memory key/value store; a key with an expiry is gone after it.</summary>
    public class InMemoryKeyStore : IKeyStore
    {
        private readonly ConcurrentDictionary<string, (string Value, DateTime? ExpiresAt)> _entries = new();

        public Task<bool> AddKeyAsync(string key, string value) => Task.FromResult(Add(key, value, null));

        public bool AddKeyWithExprity(string key, string value, long expiryInSeconds) => Add(key, value, DateTime.UtcNow.AddSeconds(expiryInSeconds));

        public Task<bool> AddKeyWithExprityAsync(string key, string value, long expiryInSeconds) => Task.FromResult(AddKeyWithExprity(key, value, expiryInSeconds));

        public Task<string> GetValueAsync(string key) => Task.FromResult(Get(key));

        public bool KeyExists(string key) => Get(key) != null;

        public Task<bool> RemoveKeyAsync(string key) => Task.FromResult(key != null && _entries.TryRemove(key, out _));

        private bool Add(string key, string value, DateTime? expiresAt)
        {
            _entries[key] = (value, expiresAt);
            return true;
        }

        private string Get(string key)
        {
            if (key == null || !_entries.TryGetValue(key, out var entry)) return null;
            if (entry.ExpiresAt <= DateTime.UtcNow)
            {
                _entries.TryRemove(key, out _);
                return null;
            }
            return entry.Value;
        }
    }

    public interface IAppSettings
    {
        string MailServiceBaseUrl { get; }
        string NotifierServerBaseUrl { get; }
        string UserAccessManagementServiceBaseUri { get; }
    }

    /// <summary>The settings of the same names.</summary>
    public class AppSettings : IAppSettings
    {
        private readonly IConfiguration _configuration;

        public AppSettings(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public string MailServiceBaseUrl => _configuration[nameof(MailServiceBaseUrl)];
        public string NotifierServerBaseUrl => _configuration[nameof(NotifierServerBaseUrl)];
        public string UserAccessManagementServiceBaseUri => _configuration[nameof(UserAccessManagementServiceBaseUri)];
    }

    public class Tenant
    {
        public string ItemId { get; set; }
        public string Name { get; set; }
    }

    public interface ITenants
    {
        Tenant GetTenantByID(string tenantId);
        IEnumerable<Site> GetSitesByTenantId(string tenantId);
        Site GetSiteById(string siteId);
    }

    /// <summary>The tenant registrations from the settings: Tenants:{tenantId} (Name), Sites:{siteId} (TenantId and the Site's members).</summary>
    public class ConfiguredTenants : ITenants
    {
        private readonly IConfiguration _configuration;

        public ConfiguredTenants(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public Tenant GetTenantByID(string tenantId)
        {
            var section = _configuration.GetSection("Tenants:" + tenantId);
            return section.Exists() ? new Tenant { ItemId = tenantId, Name = section["Name"] } : null;
        }

        public IEnumerable<Site> GetSitesByTenantId(string tenantId)
            => _configuration.GetSection("Sites").GetChildren().Where(x => x["TenantId"] == tenantId).Select(x => x.Get<Site>() ?? new Site()).ToList();

        public Site GetSiteById(string siteId)
        {
            var section = _configuration.GetSection("Sites:" + siteId);
            return section.Exists() ? section.Get<Site>() ?? new Site() : null;
        }
    }

    public interface IRowLevelSecurityHandler
    {
        Task AddRowLevelSecurityAsync<T>(T entity);
    }

    /// <summary>Gives the current user read, update and delete rights on a new entity whose lists are still empty.</summary>
    public class RowLevelSecurityHandler : IRowLevelSecurityHandler
    {
        private readonly ISecurityContextProvider _securityContextProvider;

        public RowLevelSecurityHandler(ISecurityContextProvider securityContextProvider)
        {
            _securityContextProvider = securityContextProvider;
        }

        public Task AddRowLevelSecurityAsync<T>(T entity)
        {
            var userId = _securityContextProvider.GetSecurityContext().UserId;
            foreach (var name in new[] { "IdsAllowedToRead", "IdsAllowedToUpdate", "IdsAllowedToDelete" })
            {
                var property = typeof(T).GetProperty(name);
                if (property?.PropertyType == typeof(string[]) && property.GetValue(entity) == null) property.SetValue(entity, new[] { userId });
            }
            return Task.CompletedTask;
        }
    }

    public interface IHttpService
    {
        Task<T> SendAsync<T>(HttpMethod method, string baseUri, string version, string path, object payload, string bearerToken);
    }

    public class HttpService : IHttpService
    {
        private readonly HttpClient _httpClient;

        public HttpService(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<T> SendAsync<T>(HttpMethod method, string baseUri, string version, string path, object payload, string bearerToken)
            => HttpSending.SendAsync<T>(_httpClient, method, baseUri, version, path, payload, bearerToken);
    }

    public static class HttpServiceExtensions
    {
        /// <summary>Registers IHttpService with the given timeout; the retry waits are not reproduced.</summary>
        public static IServiceCollection AddHttpService(this IServiceCollection services, int timeOutInSeconds, int sleepDurationProviderMinInSeconds, int sleepDurationProviderMaxInSeconds)
        {
            services.AddHttpClient<IHttpService, HttpService>(client => client.Timeout = TimeSpan.FromSeconds(timeOutInSeconds));
            return services;
        }
    }
}

namespace DalsalixBlocks.Genesis.Framework.RowLevelSecurity.Contracts
{
    using DalsalixBlocks.Genesis.Framework.Infrastructure;

    public static class RowLevelSecurityExtensions
    {
        public static IServiceCollection AddRowLevelSecurity(this IServiceCollection services)
            => services.AddSingleton<IRowLevelSecurityHandler, RowLevelSecurityHandler>();
    }
}
