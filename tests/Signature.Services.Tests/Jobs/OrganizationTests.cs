/*
 * Tests two organization commands on a private tenant database: updating the company language and
 * reading an email template by id. xUnit makes a new instance for each test, so tenant and
 * organization ids are fresh each time. Each test sends a valid and an invalid request and checks
 * the replies and, for the language, the stored company record.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Jobs;

[Collection("service")]
public class OrganizationTests
{
    private readonly ServiceFixture _service;
    private readonly string _tenant = "t-" + Guid.NewGuid().ToString("N");
    private readonly string _org = Guid.NewGuid().ToString();

    public OrganizationTests(ServiceFixture service) => _service = service;

    private object Context => new { TenantId = _tenant, OrganizationId = _org, UserId = Guid.NewGuid().ToString(), Roles = new[] { "admin" } };

    private IMongoCollection<BsonDocument> Collection(string name) =>
        new MongoClient($"mongodb://127.0.0.1:{_service.Mongo.Port}").GetDatabase(_tenant).GetCollection<BsonDocument>(name);

    [Fact]
    public async Task UpdateLanguageForOrganization_sets_the_company_language_and_refuses_an_empty_language()
    {
        // The company starts with "en-US", so reading "de-DE" back proves the first update was
        // written.
        await Collection("ArcCompanys").InsertOneAsync(new BsonDocument { { "_id", _org }, { "Language", "en-US" } });

        var (status, body) = await _service.Send("commands", "UpdateLanguageForOrganizationCommand", new { ItemId = _org, Language = "de-DE" }, Context);
        // The empty language is sent after the valid update, and the final read confirms the
        // refused request left "de-DE" in place.
        var (_, refused) = await _service.Send("commands", "UpdateLanguageForOrganizationCommand", new { ItemId = _org, Language = "" }, Context);

        Assert.True(status == 200, body?.ToString());
        // Success here is an empty ErrorMessages list, while the refusal is reported as a
        // validation entry naming Language.
        Assert.Empty(body["ErrorMessages"]);
        Assert.Contains(refused["Errors"]["Errors"], e => (string)e["PropertyName"] == "Language");
        Assert.Equal("de-DE", (await Collection("ArcCompanys").Find(new BsonDocument("_id", _org)).SingleAsync())["Language"].AsString);
    }

    [Fact]
    public async Task GetEmailTemplateById_finds_a_template_of_the_callers_organization_only()
    {
        var (own, other) = (Guid.NewGuid().ToString(), Guid.NewGuid().ToString());
        // Two templates in different organizations let one test show that a lookup by id is
        // limited to the caller's organization.
        await Collection("EmailTemplates").InsertManyAsync(new[] { new BsonDocument { { "_id", own }, { "OrganizationId", _org }, { "Name", "A" } }, new BsonDocument { { "_id", other }, { "OrganizationId", "org-b" }, { "Name", "B" } } });

        var (status, body) = await _service.Send("commands", "GetEmailTemplateByIdCommand", new { ItemId = own }, Context);
        var (_, notFound) = await _service.Send("commands", "GetEmailTemplateByIdCommand", new { ItemId = other }, Context);

        Assert.True(status == 200, body?.ToString());
        Assert.Equal("A", (string)body["Name"]);
        // A template of another organization gives a reply with a null ItemId, not an error
        // status.
        Assert.Null((string)notFound["ItemId"]);
    }
}
