/*
 * Tests for campaign data commands that query leads, page distinct property values and store
 * campaign configuration, plus a class for refused A/B test sends. Each test instance has its own
 * tenant database and organization. SeedLeads fills that database with four leads, of which the
 * first three belong to the test's organization. Answers come back in the body, and stored configs
 * are read straight from the tenant database.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Jobs;

[Collection("service")]
public class CampaignDataTests
{
    private readonly ServiceFixture _service;
    private readonly string _tenant = "t-" + Guid.NewGuid().ToString("N");
    private readonly string _org = Guid.NewGuid().ToString();

    public CampaignDataTests(ServiceFixture service) => _service = service;

    private object Context => new { TenantId = _tenant, OrganizationId = _org, UserId = Guid.NewGuid().ToString(), Roles = new[] { "admin" } };

    private IMongoCollection<BsonDocument> Collection(string name) =>
        new MongoClient($"mongodb://127.0.0.1:{_service.Mongo.Port}").GetDatabase(_tenant).GetCollection<BsonDocument>(name);

    /// <summary>
    /// The cities are Berlin, Bonn, "" and Berlin, and index 3 goes to org-b. This organization
    /// therefore holds Berlin, Bonn and a blank city.
    /// </summary>
    private Task SeedLeads() => Collection("ArcLeadAndTimeLines").InsertManyAsync(new[] { "Berlin", "Bonn", "", "Berlin" }.Select((city, i) =>
        new BsonDocument { { "_id", Guid.NewGuid().ToString() }, { "OrganizationId", i < 3 ? _org : "org-b" }, { "City", city }, { "Email", $"l{i}@127.0.0.1" } }));

    [Fact]
    public async Task RunCampaignFilter_pages_the_leads_matching_the_filter_with_their_total()
    {
        await SeedLeads();
        var filter = $"{{ 'OrganizationId': '{_org}' }}";

        // With three matching leads, PageSize 2 and PageNumber 1 leave one item, so page numbers
        // start at zero and page 1 skips the first 2.
        var (status, body) = await _service.Send("commands", "RunCampaignFilterCommand", new { Filter = filter, PageNumber = 1, PageSize = 2 }, Context);

        Assert.True(status == 200, body?.ToString());
        Assert.Equal(3, (long)body["TotalCount"]);
        Assert.Single(body["Data"]);
    }

    [Fact]
    public async Task RunCampaignAggregateCall_pages_the_distinct_non_blank_values_of_a_property()
    {
        await SeedLeads();
        var command = new { Entity = "ArcLeadAndTimeLines", Filter = $"{{ 'OrganizationId': '{_org}' }}", PropertyName = "City", PageNumber = 0, PageSize = 10 };

        var (status, body) = await _service.Send("commands", "RunCampaignAggregateCallCommand", command, Context);
        var (_, noFilter) = await _service.Send("commands", "RunCampaignAggregateCallCommand", command with { Filter = "" }, Context);

        Assert.True(status == 200, body?.ToString());
        // The blank city is dropped and the org-b Berlin falls outside the filter, which leaves
        // Berlin and Bonn for a total of 2.
        Assert.Equal(2, (int)body["TotalCount"]);
        Assert.Equal(new[] { "Berlin", "Bonn" }, body["Data"].Select(x => (string)x).OrderBy(x => x));
        // An empty filter is expected to return no values rather than every lead.
        Assert.Empty(noFilter["Data"]);
    }

    [Fact]
    public async Task SaveCampaignTemplatePlaceholders_replaces_the_additional_attributes_and_keeps_the_other_placeholders()
    {
        await Collection("ArcCampaignConfigs").InsertOneAsync(new BsonDocument { { "_id", Guid.NewGuid().ToString() }, { "OrganizationId", _org },
            { "PlaceHolders", new BsonDocument { { "FirstName", "{{FirstName}}" }, { "AdditionalAttributes.Old", "o" } } } });

        // Saving only Team should drop the old additional attribute, store Team under the
        // "AdditionalAttributes." prefix and leave FirstName untouched.
        var (status, body) = await _service.Send("commands", "SaveCampaignTemplatePlaceholdersCommand", new { Placeholders = new Dictionary<string, string> { ["Team"] = "t" } }, Context);

        Assert.True(status == 200, body?.ToString());
        Assert.True((bool)body["Success"]);
        var placeholders = (await Collection("ArcCampaignConfigs").Find(new BsonDocument("OrganizationId", _org)).SingleAsync())["PlaceHolders"].AsBsonDocument;
        // The names are sorted so the check does not depend on field order in the stored document.
        Assert.Equal(new[] { "AdditionalAttributes.Team", "FirstName" }, placeholders.Names.OrderBy(x => x));
    }

    [Fact]
    public async Task SaveCampaignTemplatePlaceholders_refuses_empty_placeholders()
    {
        var (status, body) = await _service.Send("commands", "SaveCampaignTemplatePlaceholdersCommand", new { Placeholders = new Dictionary<string, string>() }, Context);
        Assert.True(status == 200, body?.ToString());
        Assert.False((bool)body["Success"]);
        Assert.Contains("Placeholders", (string)body["Error"]);
    }

    [Fact]
    public async Task UpdateCampaignConfigFromEmail_sets_the_sender_address_creating_the_config_when_missing()
    {
        // The tenant database is new, so no config exists yet and the command must create one for
        // the organization.
        var (status, body) = await _service.Send("commands", "UpdateCampaignConfigFromEmailCommand", new { OrganizationId = _org, FromEmail = "news@127.0.0.1" }, Context);

        Assert.True(status == 200, body?.ToString());
        Assert.Equal(_org, (string)body["OrganizationId"]);
        var config = await Collection("ArcCampaignConfigs").Find(new BsonDocument("OrganizationId", _org)).SingleAsync();
        Assert.Equal("news@127.0.0.1", config["FromEmail"].AsString);
    }
}

[Collection("service")]
public class ABTestCampaignTests
{
    private readonly ServiceFixture _service;

    public ABTestCampaignTests(ServiceFixture service) => _service = service;

    [Theory]
    [InlineData("", "Item Id")]                                 // empty required field
    [InlineData("no-such-test", "ABTestCampaign is not found.")]  // unknown A/B test
    public async Task SendABTestCampaign_refuses_without_a_stored_test(string itemId, string error)
    {
        // A fresh tenant per case means no A/B test is stored, so both cases must fail with the
        // expected error in the body.
        var context = new { TenantId = "t-" + Guid.NewGuid().ToString("N"), OrganizationId = "o", UserId = "u", Roles = new[] { "admin" } };
        var (status, body) = await _service.Send("commands", "SendABTestCampaignCommand", new { ItemId = itemId }, context);
        Assert.True(status == 200, body?.ToString());
        Assert.Contains(error, (string)body["Error"]);
    }
}
