/*
 * A random id names both the tenant in the security context and a fresh MongoDB database, so
 * documents seeded by one test stay apart from another's. The constructor stores one company,
 * whose id is the caller's organization. Of opens collections in that database, and User adds the
 * records the user tests start from.
 */
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;
using DalsalixBlocks.Genesis.Framework.PDS.Entity;
using MongoDB.Driver;

namespace Signature.Services.Tests.Signature;

/// <summary>A tenant of its own for one test: its security context and its database, with one organization.</summary>
public class Seed
{
    public string Tenant { get; } = "sig-" + Guid.NewGuid().ToString("N");
    public string Org { get; } = Guid.NewGuid().ToString();
    public string Caller { get; } = Guid.NewGuid().ToString();
    public IMongoDatabase Db { get; }

    public Seed(ServiceFixture service)
    {
        Db = new MongoClient($"mongodb://127.0.0.1:{service.Mongo.Port}").GetDatabase(Tenant);
        Db.GetCollection<ArcCompany>("ArcCompanys").InsertOne(new ArcCompany { ItemId = Org, Name = "Acme" });
    }

    /// <summary>
    /// An empty string is kept as the organization, whereas null falls back to Org; the user tests
    /// use this to send a caller with no organization.
    /// </summary>
    public object Context(string org = null) => new
    {
        TenantId = Tenant, UserId = Caller, OrganizationId = org ?? Org, Email = "caller@acme.test",
        DisplayName = "Caller", Language = "en-US", Roles = new[] { "admin" },
    };

    /// <summary>
    /// Without a name the collection is the type name plus s, so Person gives Persons and
    /// CampaignSurveyForm gives CampaignSurveyForms.
    /// </summary>
    public IMongoCollection<T> Of<T>(string name = null) => Db.GetCollection<T>(name ?? typeof(T).Name + "s");

    /// <summary>A user, the person it created and the connection between them, as the user access management service leaves them.</summary>
    public (string UserId, string PersonId) User(string email, params string[] roles)
    {
        var userId = Guid.NewGuid().ToString();
        var personId = Guid.NewGuid().ToString();
        Of<User>().InsertOne(new User { ItemId = userId, UserName = email, Email = email, Roles = roles, Active = true });
        Of<Person>().InsertOne(new Person
        {
            ItemId = personId, CreatedBy = userId, Email = email, FirstName = "Ann", LastName = "Lee", Roles = roles,
            OrganizationList = new List<OrganizationList>(), IdsAllowedToRead = new[] { userId },
            CreateDate = DateTime.UtcNow,
        });
        // The connection links the user as parent to the person as child; the person also records
        // the user in CreatedBy, which the tests query by.
        Of<Connection>().InsertOne(new Connection { ItemId = Guid.NewGuid().ToString(), ParentEntityID = userId, ParentEntityName = "User", ChildEntityID = personId });
        return (userId, personId);
    }
}
