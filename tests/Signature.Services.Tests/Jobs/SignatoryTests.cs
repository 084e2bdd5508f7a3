/*
 * Drives the service's SetSignatoriesCommand and UnSetSignatoriesCommand through the fixture's
 * command endpoint and checks their effects directly in MongoDB. Each instance gets its own tenant
 * id, which is also the database name. xUnit builds a new instance for every test, so each test
 * starts in an empty database. A test seeds collections first, then sends the command with a
 * caller context from Context. It then asserts on the response body, the stored documents or the
 * service log.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Jobs;

[Collection("service")]
public class SignatoryTests
{
    private readonly ServiceFixture _service;
    /// <summary>
    /// A random tenant id with a prefix; Collection uses it as the database name, so every test
    /// instance reads and writes its own database.
    /// </summary>
    private readonly string _tenant = "t-" + Guid.NewGuid().ToString("N");
    /// <summary>
    /// The caller's organization; tests seed an ArcCompanys document with this id so that the
    /// service can resolve the organization's name.
    /// </summary>
    private readonly string _org = Guid.NewGuid().ToString();

    public SignatoryTests(ServiceFixture service) => _service = service;

    /// <summary>
    /// Each call builds a new UserId, so two separately built contexts stand for different users;
    /// the lead test reuses one context so that both of its commands come from the same user.
    /// </summary>
    private object Context(params string[] roles) => new { TenantId = _tenant, OrganizationId = _org, UserId = Guid.NewGuid().ToString(), Email = "owner@127.0.0.1", Roles = roles };

    /// <summary>
    /// Opens a new client on every call, pointed at the fixture's Mongo port and this instance's
    /// tenant database.
    /// </summary>
    private IMongoCollection<BsonDocument> Collection(string name) =>
        new MongoClient($"mongodb://127.0.0.1:{_service.Mongo.Port}").GetDatabase(_tenant).GetCollection<BsonDocument>(name);

    [Fact]
    public async Task SetSignatories_adds_a_person_in_the_callers_organization()
    {
        // Seeds the caller's organization so that the created person's OrganizationList can carry
        // its name, which is asserted below.
        await Collection("ArcCompanys").InsertOneAsync(new BsonDocument { { "_id", _org }, { "Name", "Org" } });
        var (status, body) = await _service.Send("commands", "SetSignatoriesCommand",
            new { Email = "Signer@127.0.0.1", FirstName = "Sig", LastName = "Ner", Phone = "123", Language = "de-DE" }, Context("admin"));

        // The body is the failure message, so a failing call shows the service's answer.
        Assert.True(status == 200, body?.ToString());
        var person = await Collection("Persons").Find(new BsonDocument("_id", (string)body["PersonId"])).SingleAsync();
        // The command sent a mixed-case Email, and the stored one is lower-cased.
        Assert.Equal("signer@127.0.0.1", person["Email"].AsString);
        Assert.Equal(_org, person["OrganizationId"].AsString);
        Assert.Contains("esigexternal", person["Roles"].AsBsonArray.Select(r => r.AsString));
        // The first OrganizationList entry takes the name of the organization seeded above.
        Assert.Equal("Org", person["OrganizationList"][0]["OrganizationName"].AsString);
        Assert.Equal("de-DE", person["Language"].AsString);
    }

    [Fact]
    public async Task SetSignatories_for_a_lead_without_a_company_sends_the_lead_edit()
    {
        var email = Guid.NewGuid().ToString("N") + "@127.0.0.1";
        var context = Context("admin");
        await Collection("ArcCompanys").InsertOneAsync(new BsonDocument { { "_id", _org }, { "Name", "Org" } });
        // Creates the lead through the service instead of seeding it, then reads the generated id
        // back by its random email, which makes the single-document lookup unambiguous.
        await _service.Send("commands", "AddContactCommand", new { Salutation = "", FirstName = "Lead", LastName = "Only", JoinedFrom = "web", Email = email }, context);
        var leadId = (await Collection("ArcLeads").Find(new BsonDocument("Email", email)).SingleAsync())["_id"].AsString;

        var (status, body) = await _service.Send("commands", "SetSignatoriesCommand", new { Email = email, FirstName = "Sig", LastName = "Ner", Phone = "555" }, context);

        Assert.True(status == 200, body?.ToString());
        // The effect checked is a logged message to the lead listener that carries this lead's id
        // and the new phone "555".
        Assert.Contains(_service.ServiceLog.Split('\n'), line => line.Contains("Message to Arc.Lead.Listener") && line.Contains($"\"ItemId\":\"{leadId}\"") && line.Contains("\"Phone\":\"555\""));
    }

    [Fact]
    public async Task SetSignatories_for_a_known_person_keeps_the_person_and_its_names()
    {
        var personId = Guid.NewGuid().ToString();
        // Seeds a person with the same email but different names; the command must return this id
        // and must not insert a second person.
        await Collection("Persons").InsertOneAsync(new BsonDocument { { "_id", personId }, { "Email", "known@127.0.0.1" }, { "FirstName", "Kno" }, { "LastName", "Wn" } });

        var (status, body) = await _service.Send("commands", "SetSignatoriesCommand",
            new { Email = "known@127.0.0.1", FirstName = "Other", LastName = "Name", Phone = "1" }, Context("admin"));

        Assert.True(status == 200, body?.ToString());
        Assert.Equal(personId, (string)body["PersonId"]);
        Assert.Equal(1, await Collection("Persons").CountDocumentsAsync(new BsonDocument("Email", "known@127.0.0.1")));
    }

    [Fact]
    public async Task UnSetSignatories_deletes_a_person_created_moments_ago_given_its_reversed_id()
    {
        var personId = Guid.NewGuid().ToString();
        // CreateDate is the current time, so the person was created just before the command runs.
        await Collection("Persons").InsertOneAsync(new BsonDocument { { "_id", personId }, { "Email", "new@127.0.0.1" }, { "CreateDate", DateTime.UtcNow } });

        var (status, body) = await _service.Send("commands", "UnSetSignatoriesCommand",
            new { PersonId = new string(personId.Reverse().ToArray()), PersonEmail = "new@127.0.0.1" }, Context("admin"));

        Assert.True(status == 200, body?.ToString());
        Assert.True((bool)body["Success"]);
        Assert.Equal(0, await Collection("Persons").CountDocumentsAsync(new BsonDocument("_id", personId)));
    }

    [Theory]
    [InlineData("")]          // empty required PersonEmail
    [InlineData("old")]       // person created long ago
    public async Task UnSetSignatories_refuses_without_a_recently_created_person(string email)
    {
        var personId = Guid.NewGuid().ToString();
        // The person was created one minute before the call. With email "old" the age is the only
        // difference from the deleting test; with "" the email is also missing.
        await Collection("Persons").InsertOneAsync(new BsonDocument { { "_id", personId }, { "Email", "old" }, { "CreateDate", DateTime.UtcNow.AddMinutes(-1) } });

        var (status, body) = await _service.Send("commands", "UnSetSignatoriesCommand",
            new { PersonId = new string(personId.Reverse().ToArray()), PersonEmail = email }, Context("admin"));

        Assert.True(status == 200, body?.ToString());
        Assert.False((bool)body["Success"]);
        // In both cases the person stays, while the response still has status 200 with Success
        // false.
        Assert.Equal(1, await Collection("Persons").CountDocumentsAsync(new BsonDocument("_id", personId)));
    }
}
