/*
 * Checks the user lookup and marketplace query commands against a private tenant database, seeding
 * persons or marketplace actions in two organizations. Matches in the caller's organization must
 * come back and those in the other must not. xUnit makes a new instance for each test, so the
 * tenant and organization ids are fresh each time. Requests go through the fixture's Send with a
 * caller context built from those ids.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Jobs;

[Collection("service")]
public class LookupTests
{
    private readonly ServiceFixture _service;
    private readonly string _tenant = "t-" + Guid.NewGuid().ToString("N");
    private readonly string _org = Guid.NewGuid().ToString();

    public LookupTests(ServiceFixture service) => _service = service;

    private object Context => new { TenantId = _tenant, OrganizationId = _org, UserId = Guid.NewGuid().ToString(), Roles = new[] { "admin" } };

    private IMongoCollection<BsonDocument> Collection(string name) =>
        new MongoClient($"mongodb://127.0.0.1:{_service.Mongo.Port}").GetDatabase(_tenant).GetCollection<BsonDocument>(name);

    /// <summary>
    /// Each seeded person gets a role scoped to the given organization, one OrganizationList entry
    /// for it, and CreatedBy set to "u-" plus the display name, which later identifies the user.
    /// </summary>
    private Task SeedPerson(string email, string name, string role, string org) => Collection("Persons").InsertOneAsync(new BsonDocument
    {
        { "_id", Guid.NewGuid().ToString() }, { "Email", email }, { "DisplayName", name }, { "CreatedBy", "u-" + name }, { "CreateDate", DateTime.UtcNow },
        { "Roles", new BsonArray { role + "_" + org } }, { "OrganizationList", new BsonArray { new BsonDocument("OrganizationId", org) } },
    });

    [Fact]
    public async Task GetUsersBySearchKey_lists_members_of_the_organization_whose_email_matches_with_their_type()
    {
        await SeedPerson("ann@127.0.0.1", "Ann", "admin", _org);
        // Same search key but another organization, so this person must not appear in the result.
        await SeedPerson("ann@elsewhere", "Ann2", "user", "org-b");

        var (status, body) = await _service.Send("commands", "GetUsersBySearchKeyCommand", new { SearchKey = "ann", OrganizationId = _org }, Context);

        Assert.True(status == 200, body?.ToString());
        var user = Assert.Single(body["UsersMatched"]);
        // The reported UserId is the person's CreatedBy value, "u-Ann", not the person's own id.
        Assert.Equal("u-Ann", (string)user["UserId"]);
        // UserType is the role's part before the organization suffix, "admin" from "admin_" plus
        // the organization.
        Assert.Equal("admin", (string)user["UserType"]);
    }

    [Fact]
    public async Task GetUsersBySearchKey_refuses_an_empty_search_key_and_reports_no_match()
    {
        var (_, empty) = await _service.Send("commands", "GetUsersBySearchKeyCommand", new { SearchKey = "", OrganizationId = _org }, Context);
        var (_, none) = await _service.Send("commands", "GetUsersBySearchKeyCommand", new { SearchKey = "nobody", OrganizationId = _org }, Context);

        // An empty search key is refused through ErrorMessages, while a key with no match is
        // reported separately through ExternalError.
        Assert.Contains(empty["ErrorMessages"], e => ((string)e).Contains("Search Key"));
        Assert.Equal("No users found with the provided search key", (string)none["ExternalError"]);
    }

    [Fact]
    public async Task GetUsersForEsignature_pages_members_of_the_callers_organization_by_email_and_needs_a_filter()
    {
        await SeedPerson("bob@127.0.0.1", "Bob", "user", _org);
        await SeedPerson("bob@other", "Bob2", "user", "org-b");

        // "BOB" matches the stored "bob@…" only when the match ignores case, and the person in
        // "org-b" is left out.
        var (status, body) = await _service.Send("commands", "GetUsersForEsignatureCommand", new { Filter = new { Email = "BOB" } }, Context);
        // With no filter at all the command answers a zero total, not an error.
        var (_, noFilter) = await _service.Send("commands", "GetUsersForEsignatureCommand", new { }, Context);

        Assert.True(status == 200, body?.ToString());
        Assert.Equal(1, (long)body["TotalCount"]);
        Assert.Equal("bob@127.0.0.1", (string)Assert.Single(body["Data"])["Email"]);
        Assert.Equal(0, (long)noFilter["TotalCount"]);
    }

    [Fact]
    public async Task RalnovoMarketplaceAction_finds_an_active_subscription_but_skips_a_cancelled_one()
    {
        var id = Guid.NewGuid().ToString();
        // One organization has an active subscription and the other only a cancelled one, so the
        // two queries below take opposite sides of the rule.
        await Collection("RalnovoMarketplaceActions").InsertManyAsync(new[]
        {
            new BsonDocument { { "_id", id }, { "OrganizationId", _org }, { "Action", "SubscriptionCreated" } },
            new BsonDocument { { "_id", Guid.NewGuid().ToString() }, { "OrganizationId", "org-b" }, { "Action", "SubscriptionCancelled" } },
        });

        var (status, body) = await _service.Send("commands", "RalnovoMarketplaceActionCommand", new { OrganizationId = _org }, Context);
        var (_, cancelled) = await _service.Send("commands", "RalnovoMarketplaceActionCommand", new { OrganizationId = "org-b" }, Context);

        Assert.True(status == 200, body?.ToString());
        Assert.True((bool)body["Success"]);
        Assert.Equal(id, (string)body["RalnovoMarketplaceAction"]["ItemId"]);
        // A cancelled subscription is not returned as found, so Success is false.
        Assert.False((bool)cancelled["Success"]);
    }
}
