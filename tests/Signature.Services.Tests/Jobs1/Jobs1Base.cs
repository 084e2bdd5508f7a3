using MongoDB.Bson;
using MongoDB.Driver;

namespace Signature.Services.Tests.Jobs1;

/// <summary>A fresh tenant and organization per test class, and the tenant's database.</summary>
public abstract class Jobs1Base
{
    protected readonly ServiceFixture Service;
    protected readonly string Tenant = "t1-" + Guid.NewGuid().ToString("N");
    protected readonly string Org = Guid.NewGuid().ToString();
    protected readonly string UserId = Guid.NewGuid().ToString();

    protected Jobs1Base(ServiceFixture service) => Service = service;

    protected object Context => new { TenantId = Tenant, UserId, OrganizationId = Org, UserName = "u@127.0.0.1", Roles = new[] { "admin" } };

    protected IMongoDatabase Db => new MongoClient($"mongodb://127.0.0.1:{Service.Mongo.Port}").GetDatabase(Tenant);

    protected IMongoCollection<BsonDocument> Coll(string name) => Db.GetCollection<BsonDocument>(name);

    protected Task<(int Status, Newtonsoft.Json.Linq.JToken Body)> Send(string typeName, object body) =>
        Service.Send("commands", typeName, body, Context);
}
