using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Jobs2;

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
        await Collection("ArcCompanys").InsertOneAsync(new BsonDocument { { "_id", _org }, { "Language", "en-US" } });

        var (status, body) = await _service.Send("commands", "UpdateLanguageForOrganizationCommand", new { ItemId = _org, Language = "de-DE" }, Context);
        var (_, refused) = await _service.Send("commands", "UpdateLanguageForOrganizationCommand", new { ItemId = _org, Language = "" }, Context);

        Assert.True(status == 200, body?.ToString());
        Assert.Empty(body["ErrorMessages"]);
        Assert.Contains(refused["Errors"]["Errors"], e => (string)e["PropertyName"] == "Language");
        Assert.Equal("de-DE", (await Collection("ArcCompanys").Find(new BsonDocument("_id", _org)).SingleAsync())["Language"].AsString);
    }

    [Fact]
    public async Task UpdateUserRole_to_user_drops_the_admin_role_of_the_organization_from_user_and_person()
    {
        var userId = Guid.NewGuid().ToString();
        await Collection("Users").InsertOneAsync(new BsonDocument { { "_id", userId }, { "Roles", new BsonArray { "appuser", "admin_" + _org, "companyadmin" } } });
        await Collection("Persons").InsertOneAsync(new BsonDocument { { "_id", Guid.NewGuid().ToString() }, { "CreatedBy", userId }, { "Email", "p@127.0.0.1" },
            { "OrganizationList", new BsonArray { new BsonDocument { { "OrganizationId", _org }, { "Role", "companyadmin" } } } } });

        var (status, body) = await _service.Send("commands", "UpdateUserRoleCommand", new { UserId = userId, IsAdmin = false }, Context);

        Assert.True(status == 200, body?.ToString());
        Assert.Empty(body["ErrorMessages"]);
        var roles = (await Collection("Users").Find(new BsonDocument("_id", userId)).SingleAsync())["Roles"].AsBsonArray.Select(r => r.AsString).ToList();
        Assert.DoesNotContain("admin_" + _org, roles);
        Assert.Contains("user_" + _org, roles);
        var person = await Collection("Persons").Find(new BsonDocument("CreatedBy", userId)).SingleAsync();
        Assert.Equal("companyuser", person["OrganizationList"][0]["Role"].AsString);
    }

    [Fact]
    public async Task UpdateUserRole_refuses_a_user_without_a_person()
    {
        var (status, body) = await _service.Send("commands", "UpdateUserRoleCommand", new { UserId = Guid.NewGuid().ToString(), IsAdmin = true }, Context);
        Assert.True(status == 200, body?.ToString());
        Assert.Contains("User not found or your are not allowed to change", body["ErrorMessages"].Select(e => (string)e));
    }

    [Fact]
    public async Task GetEmailTemplateById_finds_a_template_of_the_callers_organization_only()
    {
        var (own, other) = (Guid.NewGuid().ToString(), Guid.NewGuid().ToString());
        await Collection("EmailTemplates").InsertManyAsync(new[] { new BsonDocument { { "_id", own }, { "OrganizationId", _org }, { "Name", "A" } }, new BsonDocument { { "_id", other }, { "OrganizationId", "org-b" }, { "Name", "B" } } });

        var (status, body) = await _service.Send("commands", "GetEmailTemplateByIdCommand", new { ItemId = own }, Context);
        var (_, notFound) = await _service.Send("commands", "GetEmailTemplateByIdCommand", new { ItemId = other }, Context);

        Assert.True(status == 200, body?.ToString());
        Assert.Equal("A", (string)body["Name"]);
        Assert.Null((string)notFound["ItemId"]);
    }
}
