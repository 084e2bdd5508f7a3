/*
 * One test seeds an external campaign request with a single segment that filters on the "vip" tag
 * and carries an email template, then passes the request's id to the job. It checks that the
 * template subject is saved to EmailTemplates. It also checks that the platform services log shows
 * the campaign being made, the segment turned into a Mongo filter, and the scheduled send being
 * added.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Jobs;

[Collection("service")]
public class ArcCampaignExternalRequestTests : JobTestBase
{
    public ArcCampaignExternalRequestTests(ServiceFixture service) : base(service) { }

    [Fact]
    public async Task ArcCampaignExternalRequest_saves_the_templates_makes_the_campaign_and_schedules_it()
    {
        var requestId = Guid.NewGuid().ToString();
        var segment = new BsonDocument
        {
            { "MetaTags", new BsonDocument { { "Type", "Is" }, { "Value", new BsonArray { "vip" } } } },
            { "EmailTemplateInfo", new BsonDocument { { "ExternalEmailTemplateId", "ext-1" }, { "ExternalEmailTemplate", "<p>Hi</p>" }, { "Name", "t" }, { "Subject", "Hello" } } }
        };
        await Coll("ArcCampaignExternalRequests").InsertOneAsync(new BsonDocument
        {
            { "_id", requestId }, { "OrganizationId", Org }, { "Segments", new BsonArray { segment } }, { "Type", "Email" }, { "Name", "Spring" },
            { "ScheduleDate", new DateTime(2030, 1, 2, 15, 30, 0, DateTimeKind.Utc) }, { "Source", "shop" }
        });

        var (status, body) = await Send("ArcCampaignExternalRequestCommand", new { ItemId = requestId });

        Assert.Equal(200, status);
        Assert.True((bool)body);
        var template = await Coll("EmailTemplates").Find(new BsonDocument("OrganizationId", Org)).SingleAsync();
        Assert.Equal("Hello", template["TemplateSubject"].AsString);
        var log = Service.PlatformServicesLog;
        Assert.Contains("/Campaign/Campaign/MakeCampaign", log);
        Assert.Contains("'MetaTags':{'$in': ['vip']}", log.Replace("\\u0027", "'"));
        // The cron fields are second, minute, hour, day and month, so 2030-01-02 15:30:00 UTC
        // gives "0 30 15 2 1 ?".
        Assert.Contains("\"CronExpression\":\"0 30 15 2 1 ?\"", log);
        Assert.Contains($"POST /api/campaign-service/Campaign/Campaign/SendScheduledCampaign {{\"Action\":\"Add\",\"ItemId\":\"{requestId}\"}}", log);
    }
}
