using MongoDB.Bson;
using MongoDB.Driver;

namespace Signature.Services.Tests.Uam;

/// <summary>A fresh tenant, organization and caller per test class, the tenant's database, and seeds of a user with its person.</summary>
public abstract class UamBase : JobTestBase
{
    protected UamBase(ServiceFixture service) : base(service) { }

    protected override object Context => new { TenantId = Tenant, UserId, OrganizationId = Org, UserName = "admin@127.0.0.1", Email = "admin@127.0.0.1", Roles = new[] { "admin" } };

    protected Task<BsonDocument> One(string collection, string field, string value) =>
        Coll(collection).Find(new BsonDocument(field, value)).FirstOrDefaultAsync();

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
