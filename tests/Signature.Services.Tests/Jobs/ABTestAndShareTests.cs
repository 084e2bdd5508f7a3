/*
 * Drives the A/B test campaign commands and the share-entity email against documents seeded into a
 * per-instance tenant database. The outcome is checked in three places: the stored ABTestCampaigns
 * document, platform calls in the fixture's PlatformServicesLog, and queue messages and mails
 * captured from logging. The constructor adds one CallCapture provider per fixture, which queues
 * only "Message to " and "Mail EnqueueMail" lines into the static Calls. Because Calls is shared
 * across tests, each assertion filters it by its own campaign or lead id.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Jobs;

/// <summary>The A/B test campaign commands sent directly (the scheduled path is in Marketplace/JobTests) and the share email.</summary>
[Collection("service")]
public class ABTestAndShareTests
{
    private readonly ServiceFixture _service;
    /// <summary>
    /// A new random tenant for each test instance keeps each test's documents in their own
    /// database.
    /// </summary>
    private readonly string _tenant = "t-" + Guid.NewGuid().ToString("N");
    private readonly string _org = Guid.NewGuid().ToString();
    private readonly string _userId = Guid.NewGuid().ToString();

    public ABTestAndShareTests(ServiceFixture service)
    {
        _service = service;
        // The lock makes the check-and-add on _captured atomic, so a fixture gets only one
        // provider and no line is queued twice.
        lock (Calls) if (!_captured.Contains(service)) { _captured.Add(service); service.Services.GetRequiredService<ILoggerFactory>().AddProvider(new CallCapture()); }
    }

    /// <summary>Queue messages and mails leave through in-process clients that only log them: their log lines are kept here.</summary>
    private static readonly ConcurrentQueue<string> Calls = new();
    /// <summary>
    /// Fixtures that already carry a CallCapture provider.
    /// </summary>
    private static readonly List<ServiceFixture> _captured = new();

    /// <summary>
    /// Acts as both provider and logger: CreateLogger returns itself for every category, so lines
    /// from all categories reach the prefix filter.
    /// </summary>
    private sealed class CallCapture : ILoggerProvider, ILogger
    {
        public ILogger CreateLogger(string categoryName) => this;
        public IDisposable BeginScope<TState>(TState state) => null;
        public bool IsEnabled(LogLevel logLevel) => true;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            var line = formatter(state, exception);
            // Only these two prefixes are kept, so Calls holds just the queue sends and the
            // enqueued mails.
            if (line.StartsWith("Message to ") || line.StartsWith("Mail EnqueueMail")) Calls.Enqueue(line);
        }
        public void Dispose() { }
    }

    private object Context => new { TenantId = _tenant, OrganizationId = _org, UserId = _userId, DisplayName = "Sender", Roles = new[] { "admin" } };

    private IMongoCollection<BsonDocument> Collection(string name) =>
        new MongoClient($"mongodb://127.0.0.1:{_service.Mongo.Port}").GetDatabase(_tenant).GetCollection<BsonDocument>(name);

    /// <summary>
    /// SingleAsync throws unless exactly one test matches the id.
    /// </summary>
    private Task<BsonDocument> ABTest(string id) => Collection("ABTestCampaigns").Find(new BsonDocument("_id", id)).SingleAsync();

    /// <summary>
    /// Seeds a Draft test with the template subject "A subject", the B subject "B subject" and the
    /// from names Ann and Bob. The winning metric is Open with value 2, and a target-all publisher
    /// detail points at the template.
    /// </summary>
    private async Task<string> SeedABTest(string actionType, string testParameter, BsonDocument campaignIds = null)
    {
        var (id, templateId) = (Guid.NewGuid().ToString(), Guid.NewGuid().ToString());
        await Collection("EmailTemplates").InsertOneAsync(new BsonDocument { { "_id", templateId }, { "TemplateSubject", "A subject" } });
        await Collection("ABTestCampaigns").InsertOneAsync(new BsonDocument
        {
            { "_id", id }, { "OrganizationId", _org }, { "Name", "Spring" }, { "Status", "Draft" }, { "CampaignActionType", actionType }, { "ScheduleTime", DateTime.UtcNow.AddDays(1) },
            { "TestParameter", testParameter }, { "WinningMetric", new BsonDocument { { "Type", "Open" }, { "Value", 2 } } }, { "CampaignIds", (BsonValue)campaignIds ?? BsonNull.Value },
            { "TestParameterDetails", new BsonDocument { { "SubjectLines", new BsonDocument("BSubjectLine", "B subject") }, { "FromNames", new BsonDocument { { "AFromName", "Ann" }, { "BFromName", "Bob" } } } } },
            { "IsCampaignTargetAll", true }, { "CampaignPublisherDetailForTargetAll", new BsonDocument { { "ItemId", Guid.NewGuid().ToString() }, { "TemplateId", templateId } } },
        });
        return id;
    }

    [Fact]
    public async Task MakeABTestCampaign_regular_subject_line_test_creates_A_and_B_sends_them_and_schedules_the_winner()
    {
        // A REGULAR run with a subject-line test.
        var id = await SeedABTest("REGULAR", "SUBJECT_LINE");

        var (status, body) = await _service.Send("commands", "MakeABTestCampaignCommand", new { ItemId = id }, Context);

        Assert.True(status == 200, body?.ToString());
        Assert.True((bool)body);
        var test = await ABTest(id);
        // After a regular run the test is Published. A copy of the template with the B subject
        // exists, and both campaigns go out through MakeCampaign with their own subjects.
        Assert.Equal("Published", test["Status"].AsString);
        var (a, b) = (test["CampaignIds"]["ACampaignId"].AsString, test["CampaignIds"]["BCampaignId"].AsString);
        Assert.Equal(1, await Collection("EmailTemplates").CountDocumentsAsync(new BsonDocument("TemplateSubject", "B subject")));
        var log = _service.PlatformServicesLog.Split('\n');
        Assert.Contains(log, l => l.Contains("/Campaign/MakeCampaign") && l.Contains(a) && l.Contains("A subject"));
        Assert.Contains(log, l => l.Contains("/Campaign/MakeCampaign") && l.Contains(b) && l.Contains("B subject"));
        // The A and B sends go to the transactional listener with SendWinner false, and the winner
        // selection is queued on the scheduler.
        Assert.Contains(Calls, l => l.Contains("Arc.Campaign.Transactional.Listener") && l.Contains(id) && l.Contains("\"SendWinner\":false"));
        Assert.Contains(Calls, l => l.Contains("ArcSchedulerQueue") && l.Contains("SendWinningABTestCampaign") && l.Contains(id));
    }

    [Fact]
    public async Task MakeABTestCampaign_scheduled_test_creates_A_and_B_and_only_schedules_the_whole_test()
    {
        // A SCHEDULER run with a from-name test: the test stays Draft, B is made with
        // CustomFromName Bob, and only SendScheduledABTestCampaign is queued, with no listener
        // message.
        var id = await SeedABTest("SCHEDULER", "FROM_NAME");

        var (status, body) = await _service.Send("commands", "MakeABTestCampaignCommand", new { ItemId = id }, Context);

        Assert.True(status == 200, body?.ToString());
        Assert.True((bool)body);
        var test = await ABTest(id);
        Assert.Equal("Draft", test["Status"].AsString);
        var b = test["CampaignIds"]["BCampaignId"].AsString;
        Assert.Contains(_service.PlatformServicesLog.Split('\n'), l => l.Contains("/Campaign/MakeCampaign") && l.Contains(b) && l.Contains("\"CustomFromName\":\"Bob\""));
        Assert.Contains(Calls, l => l.Contains("ArcSchedulerQueue") && l.Contains("SendScheduledABTestCampaign") && l.Contains(id));
        Assert.DoesNotContain(Calls, l => l.Contains("Arc.Campaign.Transactional.Listener") && l.Contains(id));
    }

    /// <summary>
    /// Both send commands reject an empty organization through validation and reject another
    /// organization's test, each with its own not-found wording. The test status must stay Draft.
    /// </summary>
    [Theory]
    [InlineData("SendScheduledABTestCampaignCommand", "", "'Organization Id' must not be empty.")]
    [InlineData("SendScheduledABTestCampaignCommand", "other-org", "ABTestCampaign is not found.")]
    [InlineData("SendWinningABTestCampaignCommand", "", "'Organization Id' must not be empty.")]
    [InlineData("SendWinningABTestCampaignCommand", "other-org", "A/B Test Campaign is not found.")]
    public async Task AB_test_sends_refuse_a_missing_organization_and_a_test_of_another_organization(string command, string org, string error)
    {
        var id = await SeedABTest("SCHEDULER", "FROM_NAME");

        var (status, body) = await _service.Send("commands", command, new { ABTestCampaignId = id, OrganizationId = org }, Context);

        Assert.True(status == 200, body?.ToString());
        Assert.Equal(error, (string)body["Error"]);
        Assert.Equal("Draft", (await ABTest(id))["Status"].AsString);
    }

    [Fact]
    public async Task SendWinningABTestCampaign_copies_B_when_it_has_more_of_the_metric_and_answers_not_found_without_its_campaign()
    {
        var (a, b) = (Guid.NewGuid().ToString(), Guid.NewGuid().ToString());
        // The campaign ids are preset, and the performances give A 1 open and B 3 opens, so B is
        // the winner under the Open metric.
        var id = await SeedABTest("REGULAR", "FROM_NAME", new BsonDocument { { "ACampaignId", a }, { "BCampaignId", b } });
        foreach (var (campaign, count) in new[] { (a, 1), (b, 3) })
            await Collection("ArcCampaignDomainPerformances").InsertOneAsync(new BsonDocument { { "_id", Guid.NewGuid().ToString() }, { "OrganizationId", _org }, { "CampaignId", campaign }, { "EventType", "Open" }, { "Count", count } });
        var command = new { ABTestCampaignId = id, OrganizationId = _org };

        // Before B's ArcCampaigns document exists, the winner cannot be loaded, so the command
        // answers "Winning Campaign is not found.".
        Assert.Equal("Winning Campaign is not found.", (string)(await _service.Send("commands", "SendWinningABTestCampaignCommand", command, Context)).Body["Error"]);
        await Collection("ArcCampaigns").InsertOneAsync(new BsonDocument { { "_id", b }, { "OrganizationId", _org }, { "Name", "Variant B" }, { "CampaignMediaDetails", new BsonArray() } });
        var (status, body) = await _service.Send("commands", "SendWinningABTestCampaignCommand", command, Context);

        Assert.True(status == 200, body?.ToString());
        // A missing Error field casts to null, which marks success.
        Assert.Null((string)body["Error"]);
        // WinningCampaignId is a new campaign made from B, as the MakeCampaign line with that id
        // and "Variant B" shows. It is then sent with SendWinner true.
        var winner = (await ABTest(id))["CampaignIds"]["WinningCampaignId"].AsString;
        Assert.Contains(_service.PlatformServicesLog.Split('\n'), l => l.Contains("/Campaign/MakeCampaign") && l.Contains(winner) && l.Contains("Variant B"));
        Assert.Contains(Calls, l => l.Contains("Arc.Campaign.Transactional.Listener") && l.Contains(id) && l.Contains("\"SendWinner\":true"));
    }

    [Fact]
    public async Task SendShareEntityEmail_mails_the_users_of_the_shared_roles_who_may_see_the_entity_but_not_the_sender()
    {
        var (leadId, otherOrg, member, outsider) = (Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), Guid.NewGuid().ToString());
        await Collection("ArcLeads").InsertOneAsync(new BsonDocument { { "_id", leadId }, { "FullName", "Lee Lead" } });
        await Collection("ArcCompanys").InsertOneAsync(new BsonDocument { { "_id", _org }, { "Name", "Sender Org" } });
        // This person links member to otherOrg through the role sales_ plus that org id, which is
        // how sharing with the "sales" role reaches member.
        await Collection("Persons").InsertOneAsync(new BsonDocument { { "_id", Guid.NewGuid().ToString() }, { "CreatedBy", member }, { "Roles", new BsonArray { "sales_" + otherOrg } },
            { "OrganizationList", new BsonArray { new BsonDocument("OrganizationId", otherOrg) } } });
        // member and the sender hold lead_ plus otherOrg, and outsider only "other". The expected
        // result is that member alone is mailed: outsider lacks a lead role and the sender is left
        // out.
        foreach (var (user, role) in new[] { (member, "lead_" + otherOrg), (outsider, "other"), (_userId, "lead_" + otherOrg) })
            await Collection("Users").InsertOneAsync(new BsonDocument { { "_id", user }, { "Email", user + "@127.0.0.1" }, { "DisplayName", "U" }, { "Roles", new BsonArray { role } } });
        // The lead is shared with otherOrg through the sales role and through explicit ids for
        // outsider and the sender, with editing allowed.
        var share = new { EntityName = "ArcLead", ItemIds = new[] { leadId }, OrganizationShareDetails = new[] { new { OrganizationId = otherOrg, Roles = new[] { "sales" }, UserIds = new[] { outsider, _userId }, AllowEditPermission = true } } };

        var (status, body) = await _service.Send("commands", "SendShareEntityEmailCommand", new { EntityShareCommand = share, Language = "de-DE" }, Context);

        Assert.True(status == 200, body?.ToString());
        Assert.True((bool)body);
        // Filtering by leadId ignores lines from other tests, and exactly one mail must remain.
        var mails = Calls.Where(l => l.Contains(leadId)).ToList();
        var mail = Assert.Single(mails);
        Assert.Contains(member + "@127.0.0.1", mail);
        // With de-DE and AllowEditPermission true, the role text is expected to be "Bearbeiten".
        // The entity name comes from FullName and the organization name from ArcCompanys.
        Assert.Contains("\"userRole\":\"Bearbeiten\"", mail);
        Assert.Contains("\"entityName\":\"Lee Lead\"", mail);
        Assert.Contains("\"organizationName\":\"Sender Org\"", mail);
    }
}
