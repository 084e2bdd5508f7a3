/*
 * Because xUnit builds a new test class instance for each test, every test gets new random tenant,
 * organization and user ids. The tenant, prefixed "t-" with its hyphens dropped, also names the
 * MongoDB database.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json.Linq;

namespace Signature.Services.Tests;

/// <summary>A fresh tenant, organization and caller per test class, the tenant's database, and commands sent as that caller.</summary>
public abstract class JobTestBase
{
    protected readonly ServiceFixture Service;
    protected readonly string Tenant = "t-" + Guid.NewGuid().ToString("N");
    protected readonly string Org = Guid.NewGuid().ToString();
    protected readonly string UserId = Guid.NewGuid().ToString();

    protected JobTestBase(ServiceFixture service) => Service = service;

    protected virtual object Context => new { TenantId = Tenant, UserId, OrganizationId = Org, UserName = "u@127.0.0.1", Email = "u@127.0.0.1", DisplayName = "U Ser", Roles = new[] { "admin" } };

    /// <summary>
    /// A new MongoClient is built on every access, pointed at the fixture's Mongo port and this
    /// instance's tenant database.
    /// </summary>
    protected IMongoDatabase Db => new MongoClient($"mongodb://127.0.0.1:{Service.Mongo.Port}").GetDatabase(Tenant);

    protected IMongoCollection<BsonDocument> Coll(string name) => Db.GetCollection<BsonDocument>(name);

    protected Task<(int Status, JToken Body)> Send(string typeName, object body) => Service.Send("commands", typeName, body, Context);
}
