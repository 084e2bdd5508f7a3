/*
 * Exercises the UILM config commands through JobTestBase.Send: create, get by id, list with a name
 * filter, update and delete. Each step is checked through the response bodies and the
 * ArcUILMConfigs collection. Create is the shared seeding step, and the id it picks is the one
 * later commands address.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Jobs;

[Collection("service")]
public class UILMConfigTests : JobTestBase
{
    public UILMConfigTests(ServiceFixture service) : base(service) { }

    /// <summary>
    /// Creates a config in the caller's organization Org and returns the id it chose; the later
    /// lookups by _id show that the service stores the config under that id.
    /// </summary>
    private async Task<string> Create(string name)
    {
        var id = Guid.NewGuid().ToString();
        await Send("CreateUILMConfigCommand", new { ItemId = id, TokenUrl = "t", SiteName = "s", ClientId = "c", ClientSecret = "x", Name = name, OrganizationId = Org });
        return id;
    }

    [Fact]
    public async Task UILM_configs_are_read_listed_and_updated_within_the_organization()
    {
        var id = await Create("first");
        await Create("second");

        var (_, body) = await Send("GetUILMConfigCommand", new { ItemId = id });
        Assert.Equal("first", (string)body["ArcUILMConfig"]["Name"]);

        (_, body) = await Send("GetUILMConfigsCommand", new { Filter = new { Name = "second" } });
        // Both configs exist, but the name filter matches only "second", so TotalCount is 1.
        Assert.Equal(1, (int)body["TotalCount"]);
        Assert.Equal("second", (string)body["ArcUILMConfigs"][0]["Name"]);

        (_, body) = await Send("UpdateUILMConfigCommand", new { ItemId = id, TokenUrl = "t2", SiteName = "s", ClientId = "c", ClientSecret = "x", Name = "renamed", OrganizationId = Org });
        Assert.True((bool)body["ExecutionStatus"]);
        // Confirms the rename in the stored document, not only through ExecutionStatus.
        Assert.Equal("renamed", (await Coll("ArcUILMConfigs").Find(new BsonDocument("_id", id)).SingleAsync())["Name"].AsString);

        (_, body) = await Send("UpdateUILMConfigCommand", new { ItemId = id, TokenUrl = "t2", SiteName = "s", ClientId = "c", ClientSecret = "x", Name = "n", OrganizationId = "other" });
        // This update names another OrganizationId, and it is refused with an error message in
        // Errors.
        Assert.Contains("Your are not allowed to update the config", body["Errors"].Values<string>());
    }

    [Fact]
    public async Task DeleteUILMConfig_removes_the_config_and_reports_an_unknown_one()
    {
        var id = await Create("gone");

        var (_, body) = await Send("DeleteUILMConfigCommand", new { ItemId = id });
        Assert.True((bool)body["ExecutionStatus"]);
        Assert.Equal(0, await Coll("ArcUILMConfigs").CountDocumentsAsync(new BsonDocument("_id", id)));

        (_, body) = await Send("DeleteUILMConfigCommand", new { ItemId = id });
        // The second delete of the same id finds nothing and reports that in Errors.
        Assert.Contains("Config is not found", body["Errors"].Values<string>());
    }
}
