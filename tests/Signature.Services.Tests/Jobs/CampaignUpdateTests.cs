/*
 * Tests for the analytics update commands of a campaign, each seeding a document in
 * ArcCampaignAnalyticss and reading back what the command wrote. The summary update fills
 * AnalyticsSummary. The lead update adds an open event to the lead found by the opener's email.
 * The domain and location updates store their figures keyed by name. For the lead test, contacts
 * are first created through the add-contact command, then the update is sent.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Jobs;

[Collection("service")]
public class CampaignUpdateTests : JobTestBase
{
    public CampaignUpdateTests(ServiceFixture service) : base(service) { }

    [Fact]
    public async Task CampaignUpdate_replaces_the_analytics_summary_of_the_campaign()
    {
        var campaignId = Guid.NewGuid().ToString();
        // The analytics document uses the campaign id as its own _id, which the Find below relies
        // on.
        await Coll("ArcCampaignAnalyticss").InsertOneAsync(new BsonDocument { { "_id", campaignId }, { "CampaignId", campaignId } });

        var (status, body) = await Send("CampaignUpdateCommand", new { CampaignId = campaignId, AnalyticsDetails = new { EmailSent = 7, OpenTotal = 3, ForwardCount = 2, ForwardOpen = 1, ReportingTime = "now" } });

        Assert.Equal(200, status);
        Assert.True((bool)body);
        var summary = (await Coll("ArcCampaignAnalyticss").Find(new BsonDocument("_id", campaignId)).SingleAsync())["AnalyticsSummary"];
        Assert.Equal(7, summary["EmailSent"].AsInt32);
        Assert.Equal(3, summary["OpenTotal"].AsInt32);
        Assert.Equal(1, summary["ForwardOpen"].AsInt32);
    }

    [Fact]
    public async Task CampaignLeadUpdate_records_one_open_event_on_the_leads_with_the_opener_email()
    {
        var campaignId = Guid.NewGuid().ToString();
        await Coll("ArcCampaignAnalyticss").InsertOneAsync(new BsonDocument { { "_id", Guid.NewGuid().ToString() }, { "CampaignId", campaignId }, { "OrganizationId", Org } });
        await Send("AddContactCommand", new { Salutation = "", FirstName = "O", LastName = "Pener", JoinedFrom = "web", Email = "o@127.0.0.1" });
        // The phone-only contact gives a second lead that the opener email does not match.
        await Send("AddContactCommand", new { Salutation = "", FirstName = "P", LastName = "Hone", JoinedFrom = "web", Phone = "+41 1" });
        var leadId = (await Coll("ArcLeads").Find(new BsonDocument("Email", "o@127.0.0.1")).SingleAsync())["_id"].AsString;

        var (status, body) = await Send("CampaignLeadUpdateCommand", new
        {
            CampaignId = campaignId,
            CampaignAnalyticsLeadWise = new { OpenerEmails = new[] { new { Email = "o@127.0.0.1", OpenedTime = new[] { "2024-01-02T03:04:05Z" } } } }
        });

        Assert.Equal(200, status);
        Assert.True((bool)body);
        var events = (await Coll("ArcLeads").Find(new BsonDocument("_id", leadId)).SingleAsync())["LeadEventSummaries"];
        // One opener entry with one opened time gives exactly one event summary, of type
        // CampaignOpened and tied to this campaign.
        var opened = Assert.Single(events.AsBsonArray);
        Assert.Equal("CampaignOpened", opened["ActionType"].AsString);
        Assert.Equal(campaignId, opened["CampaignId"].AsString);
    }

    [Fact]
    public async Task CampaignDomain_and_location_updates_store_the_figures_of_the_campaign()
    {
        var campaignId = Guid.NewGuid().ToString();
        await Coll("ArcCampaignAnalyticss").InsertOneAsync(new BsonDocument { { "_id", campaignId }, { "CampaignId", campaignId } });

        // Both updates write to the same analytics document, and each fills its own field.
        await Send("CampaignDomainUpdateCommand", new { CampaignId = campaignId, CampaignAnalyticsDomainWise = new { Domains = new Dictionary<string, object> { ["example.com"] = new { EmailSent = 4, OpenUnique = 2 } } } });
        await Send("CampaignLocationUpdateCommand", new { CampaignId = campaignId, CampaignAnalyticsLocationWise = new { Locations = new Dictionary<string, object> { ["Bern"] = new { ClickTotal = 5 } } } });

        var analytics = await Coll("ArcCampaignAnalyticss").Find(new BsonDocument("_id", campaignId)).SingleAsync();
        // Dictionaries are stored as arrays of documents with the key in k and the value in v, so
        // each domain or location is read as one such entry.
        var domain = Assert.Single(analytics["AnalyticsDomainWise"]["Domains"].AsBsonArray);
        Assert.Equal(("example.com", 4, 2), (domain["k"].AsString, domain["v"]["EmailSent"].AsInt32, domain["v"]["OpenUnique"].AsInt32));
        var location = Assert.Single(analytics["AnalyticsLocationWise"]["Locations"].AsBsonArray);
        Assert.Equal(("Bern", 5), (location["k"].AsString, location["v"]["ClickTotal"].AsInt32));
    }
}
