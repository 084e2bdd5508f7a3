using MongoDB.Bson;
using MongoDB.Driver;

namespace Signature.Services.Tests.Uam;

/// <summary>A fresh tenant, organization and caller per test class, the tenant's database, and seeds of a user with its person.</summary>
public abstract class UamBase
{
    protected readonly ServiceFixture Service;
    protected readonly string Tenant = "t4-" + Guid.NewGuid().ToString("N");
    protected readonly string Org = Guid.NewGuid().ToString();
    protected readonly string UserId = Guid.NewGuid().ToString();

    protected UamBase(ServiceFixture service) => Service = service;

    protected virtual object Context => new { TenantId = Tenant, UserId, OrganizationId = Org, UserName = "admin@127.0.0.1", Email = "admin@127.0.0.1", Roles = new[] { "admin" } };

    protected IMongoDatabase Db => new MongoClient($"mongodb://127.0.0.1:{Service.Mongo.Port}").GetDatabase(Tenant);

    protected IMongoCollection<BsonDocument> Coll(string name) => Db.GetCollection<BsonDocument>(name);

    protected Task<BsonDocument> One(string collection, string field, string value) =>
        Coll(collection).Find(new BsonDocument(field, value)).FirstOrDefaultAsync();

    protected Task<(int Status, Newtonsoft.Json.Linq.JToken Body)> Send(string typeName, object body) =>
        Service.Send("commands", typeName, body, Context);

    /// <summary>A user (roles as given) and the person it created, member of the organization.</summary>
    protected async Task<string> SeedUser(string email, params string[] roles)
    {
        var id = Guid.NewGuid().ToString();
        await Coll("Users").InsertOneAsync(new BsonDocument { { "_id", id }, { "Email", email }, { "UserName", email }, { "Active", true }, { "Roles", new BsonArray(roles) } });
        await Coll("Persons").InsertOneAsync(new BsonDocument
        {
            { "_id", Guid.NewGuid().ToString() }, { "CreatedBy", id }, { "Email", email }, { "FirstName", "Ada" }, { "Active", true }, { "Roles", new BsonArray(roles) },
            { "OrganizationList", new BsonArray { new BsonDocument { { "OrganizationId", Org }, { "Role", "companyuser" } } } },
        });
        return id;
    }
}
