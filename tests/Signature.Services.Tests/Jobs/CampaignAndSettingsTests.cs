/*
 * Tests that drive campaign creation, e-signature configuration and email template commands
 * through the fixture's Send with an explicit tenant and role context. Results are read from that
 * tenant's MongoDB database or from the platform services log. xUnit makes a new class instance
 * for each test, so every test gets its own tenant id, its own database and its own organization
 * id. Checks such as zero stored requests depend on that. The Campaign helper builds one email
 * campaign request whose single segment filters on Sex and carries an inline template.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Jobs;

[Collection("service")]
public class CampaignAndSettingsTests
{
    private readonly ServiceFixture _service;
    private readonly string _tenant = "t-" + Guid.NewGuid().ToString("N");
    private readonly string _org = Guid.NewGuid().ToString();

    public CampaignAndSettingsTests(ServiceFixture service) => _service = service;

    /// <summary>
    /// Each call draws a new UserId; only tenant, organization and roles stay fixed within a test.
    /// </summary>
    private object Context(params string[] roles) => new { TenantId = _tenant, OrganizationId = _org, UserId = Guid.NewGuid().ToString(), Roles = roles };

    /// <summary>
    /// The tests read the database named after the tenant id sent in Context.
    /// </summary>
    private IMongoCollection<BsonDocument> Collection(string name) =>
        new MongoClient($"mongodb://127.0.0.1:{_service.Mongo.Port}").GetDatabase(_tenant).GetCollection<BsonDocument>(name);

    private object Campaign(string name) => new
    {
        OrganizationId = _org, Name = name, Type = "Email", Source = "test", CampaignActionType = "SCHEDULER", ScheduleDate = DateTime.UtcNow.AddDays(1), TimeZone = "UTC",
        Segments = new[] { new { Sex = new { Type = "Is", Value = new[] { "Male" } }, EmailTemplateInfo = new { ExternalEmailTemplateId = "ext-1", ExternalEmailTemplate = "<p>Hi</p>", Name = "T", Subject = "S" } } },
    };

    [Fact]
    public async Task MakeCampaign_stores_the_request_and_creates_and_sends_the_campaign_at_the_campaign_service()
    {
        var (status, body) = await _service.Send("commands", "MakeCampaignCommand", Campaign("Spring"), Context("admin"));

        // The body is passed as the failure message, so a non-200 answer shows what the service
        // returned.
        Assert.True(status == 200, body?.ToString());
        var id = (string)body["CampaignId"];
        Assert.True((bool)body["Success"]);
        Assert.Equal("Spring", (await Collection("ArcCampaignExternalRequests").Find(new BsonDocument("_id", id)).SingleAsync())["Name"].AsString);
        Assert.Equal("S", (await Collection("EmailTemplates").Find(new BsonDocument("OrganizationId", _org)).SingleAsync())["TemplateSubject"].AsString);
        // Splitting into lines makes both conditions hold on the same logged request rather than
        // anywhere in the whole log.
        var log = _service.PlatformServicesLog.Split('\n');
        Assert.Contains(log, l => l.Contains("/Campaign/Campaign/MakeCampaign") && l.Contains(id) && l.Contains("Spring"));
        Assert.Contains(log, l => l.Contains("/Campaign/Campaign/SendScheduledCampaign") && l.Contains(id));
    }

    [Fact]
    public async Task MakeCampaign_with_an_empty_name_answers_the_validation_error_and_stores_nothing()
    {
        var (status, body) = await _service.Send("commands", "MakeCampaignCommand", Campaign(""), Context("admin"));

        // A refused request still answers 200 and carries the error in the body. The zero count
        // holds because this test's tenant database starts empty.
        Assert.True(status == 200, body?.ToString());
        Assert.Contains("Name", (string)body["Error"]);
        Assert.Null((string)body["CampaignId"]);
        Assert.Equal(0, await Collection("ArcCampaignExternalRequests").CountDocumentsAsync(FilterDefinition<BsonDocument>.Empty));
    }

    [Fact]
    public async Task SetESignatureConfiguration_saves_configurations_that_GetESignatureConfiguration_returns_by_organization()
    {
        var config = new { ItemId = Guid.NewGuid().ToString(), OrganizationId = _org, SignatureClass = "Advanced", CustomConfigurations = new { ClickOnceSignInUriTemplate = "u" } };
        var (status, body) = await _service.Send("commands", "SetESignatureConfigurationCommand", new { ESignatureConfigurations = new[] { config } }, Context("admin"));
        Assert.True(status == 200, body?.ToString());
        Assert.True((bool)body["Status"]);

        var (_, got) = await _service.Send("commands", "GetESignatureConfigurationCommand", new { OrganizationId = _org }, Context("admin"));
        var saved = Assert.Single(got["ESignatureConfigurations"]);
        Assert.Equal(config.ItemId, (string)saved["ItemId"]);
        Assert.Equal("u", (string)saved["CustomConfigurations"]["ClickOnceSignInUriTemplate"]);
        // Reading for another organization id must return an empty list, so configurations are
        // filtered by organization.
        Assert.Empty((await _service.Send("commands", "GetESignatureConfigurationCommand", new { OrganizationId = "other" }, Context("admin"))).Body["ESignatureConfigurations"]);
    }

    [Fact]
    public async Task SetEmailTemplet_saves_then_updates_the_template_of_a_name_and_language_that_GetEmailTemplet_reads()
    {
        var template = new { Name = "Invite", OrganizationId = _org, Language = "de-DE", TemplateSubject = "Old", TemplateBody = "<p/>" };
        var (_, first) = await _service.Send("commands", "SetEmailTempletCommand", template, Context("admin"));
        // The with expression copies the anonymous payload and changes only the subject, so name
        // and language stay the same.
        var (status, second) = await _service.Send("commands", "SetEmailTempletCommand", template with { TemplateSubject = "New" }, Context("admin"));

        Assert.True(status == 200, second?.ToString());
        // The same ItemId and a count of one show that the second save updates the template of
        // that name and language instead of adding another.
        Assert.Equal((string)first["ItemId"], (string)second["ItemId"]);
        Assert.Equal(1, await Collection("EmailTemplates").CountDocumentsAsync(new BsonDocument("Name", "Invite")));
        var (_, got) = await _service.Send("commands", "GetEmailTempletCommand", new { Name = "Invite", Language = "de-DE" }, Context("admin"));
        Assert.Equal((string)first["ItemId"], (string)got["ItemId"]);
        Assert.Equal("New", (string)got["TemplateSubject"]);
    }

    [Fact]
    public async Task EmailTemplets_of_another_organization_are_kept_and_read_by_a_globaladmin_only()
    {
        // A globaladmin saves a template under org-b, which differs from the context's own
        // organization.
        var (_, saved) = await _service.Send("commands", "SetEmailTempletCommand", new { Name = "Other", OrganizationId = "org-b", Language = "en-US", TemplateSubject = "B" }, Context("globaladmin"));
        var query = new { Name = "Other", OrganizationId = "org-b", Language = "en-US" };

        var (_, asAdmin) = await _service.Send("commands", "GetEmailTempletCommand", query, Context("admin"));
        var (_, asGlobal) = await _service.Send("commands", "GetEmailTempletCommand", query, Context("globaladmin"));

        // An admin of a different organization gets no ItemId back, while a globaladmin reads the
        // org-b template.
        Assert.Null((string)asAdmin["ItemId"]);
        Assert.Equal((string)saved["ItemId"], (string)asGlobal["ItemId"]);
    }
}
