// Stand-in for the maker's framework library (DalsalixBlocks.Genesis.Framework): tenant data contexts and the repository on MongoDB, written from the callers in src/.
using System.Collections;
using System.Linq.Expressions;
using Microsoft.Extensions.Configuration;
using MongoDB.Bson;
using MongoDB.Driver;

namespace DalsalixBlocks.Genesis.Framework.Infrastructure;

public interface IBlocksMongoDbDataContextProvider
{
    IMongoDatabase GetTenantDataContext();
    IMongoDatabase GetTenantDataContext(string tenantId);
}

/// <summary>One database per tenant id on the connection string MongoDb:ConnectionString.</summary>
public class BlocksMongoDbDataContextProvider : IBlocksMongoDbDataContextProvider
{
    private readonly MongoClient _client;
    private readonly ISecurityContextProvider _securityContextProvider;

    public BlocksMongoDbDataContextProvider(IConfiguration configuration, ISecurityContextProvider securityContextProvider)
    {
        // The service's queries are written for the driver's first LINQ provider (positional [-1], ElemMatch over Contains).
        var settings = MongoClientSettings.FromConnectionString(configuration["MongoDb:ConnectionString"] ?? "mongodb://127.0.0.1:27027");
        settings.LinqProvider = MongoDB.Driver.Linq.LinqProvider.V2;
        _client = new MongoClient(settings);
        _securityContextProvider = securityContextProvider;
    }

    public IMongoDatabase GetTenantDataContext() => GetTenantDataContext(_securityContextProvider.GetSecurityContext().TenantId);

    public IMongoDatabase GetTenantDataContext(string tenantId) => _client.GetDatabase(tenantId);
}

public interface IRepository
{
    T GetItem<T>(Expression<Func<T, bool>> filter);
    Task<T> GetItemAsync<T>(Expression<Func<T, bool>> filter);
    IEnumerable<T> GetItems<T>(Expression<Func<T, bool>> filter);
    Task<bool> ExistsAsync<T>(Expression<Func<T, bool>> filter);
    Task SaveAsync<T>(T entity, string collectionName);
    Task UpdateAsync<T>(Expression<Func<T, bool>> filter, IDictionary<string, object> updates);
    Task DeleteAsync<T>(Expression<Func<T, bool>> filter);
}

/// <summary>Works on the current tenant's database; collection name = entity type name + "s".</summary>
public class Repository : IRepository
{
    private readonly IBlocksMongoDbDataContextProvider _dataContextProvider;

    public Repository(IBlocksMongoDbDataContextProvider dataContextProvider)
    {
        _dataContextProvider = dataContextProvider;
    }

    private IMongoCollection<T> Collection<T>(string collectionName = null)
        => _dataContextProvider.GetTenantDataContext().GetCollection<T>(string.IsNullOrWhiteSpace(collectionName) ? typeof(T).Name + "s" : collectionName);

    public T GetItem<T>(Expression<Func<T, bool>> filter) => Collection<T>().Find(filter).FirstOrDefault();

    public async Task<T> GetItemAsync<T>(Expression<Func<T, bool>> filter) => await Collection<T>().Find(filter).FirstOrDefaultAsync();

    public IEnumerable<T> GetItems<T>(Expression<Func<T, bool>> filter) => Collection<T>().Find(filter).ToList();

    public async Task<bool> ExistsAsync<T>(Expression<Func<T, bool>> filter) => await Collection<T>().Find(filter).AnyAsync();

    public Task SaveAsync<T>(T entity, string collectionName) => Collection<T>(collectionName).InsertOneAsync(entity);

    public Task UpdateAsync<T>(Expression<Func<T, bool>> filter, IDictionary<string, object> updates)
    {
        var set = new BsonDocument(updates.Select(x => new BsonElement(x.Key, ToBson(x.Value))));
        return Collection<T>().UpdateManyAsync(filter, new BsonDocument("$set", set));
    }

    public Task DeleteAsync<T>(Expression<Func<T, bool>> filter) => Collection<T>().DeleteManyAsync(filter);

    private static BsonValue ToBson(object value)
    {
        if (value == null) return BsonNull.Value;
        if (value is IEnumerable items && value is not string) return new BsonArray(items.Cast<object>().Select(ToBson));
        return BsonTypeMapper.TryMapToBsonValue(value, out var bsonValue) ? bsonValue : value.ToBsonDocument(value.GetType());
    }
}
