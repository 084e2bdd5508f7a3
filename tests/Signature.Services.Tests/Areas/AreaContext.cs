/*
 * Sets up one test's own tenant: new tenant, organization and user ids made from fresh GUIDs, a
 * MongoDB database on the fixture's Mongo port named after the tenant id, and helpers to seed and
 * look up documents there.
 */
using MongoDB.Bson;
using MongoDB.Driver;

namespace Signature.Services.Tests.Areas;

/// <summary>A fresh tenant/organization for one test, and its MongoDB database.</summary>
public sealed class AreaContext
{
    public string TenantId { get; } = "t-" + Guid.NewGuid().ToString("N");
    public string OrgId { get; } = "o-" + Guid.NewGuid().ToString("N");
    public string UserId { get; } = "u-" + Guid.NewGuid().ToString("N");
    public IMongoDatabase Db { get; }

    public AreaContext(ServiceFixture fixture) =>
        Db = new MongoClient($"mongodb://127.0.0.1:{fixture.Mongo.Port}").GetDatabase(TenantId);

    public object Security => new { TenantId, OrganizationId = OrgId, UserId, DisplayName = "Tester", Email = "tester@example.com", Roles = new[] { "admin" } };

    public IMongoCollection<BsonDocument> C(string name) => Db.GetCollection<BsonDocument>(name);

    public void Seed(string collection, params object[] docs) =>
        C(collection).InsertMany(docs.Select(d => d.ToBsonDocument()));

    /// <summary>
    /// Gives null when no document in the collection has that _id.
    /// </summary>
    public BsonDocument Find(string collection, string id) =>
        C(collection).Find(new BsonDocument("_id", id)).FirstOrDefault();
}
