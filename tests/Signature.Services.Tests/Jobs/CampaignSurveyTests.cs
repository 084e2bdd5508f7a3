/*
 * Tests for campaign survey commands that seed forms, responses, events and leads through Coll and
 * check the answers returned by Send. The Form helper stores a form of this organization with a
 * flag for whether it still collects feedback, along with the campaigns it belongs to. Answer
 * stores one lead's response to a form, always for campaign c1. Together they cover click counts,
 * reading one form by URL, sent and answered totals, listing, searching and paging submissions,
 * counts per day, and template placeholders.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Signature.Services.Tests.Jobs;

[Collection("service")]
public class CampaignSurveyTests : JobTestBase
{
    public CampaignSurveyTests(ServiceFixture service) : base(service) { }

    private Task Form(string id, bool collecting, params string[] campaignIds) => Coll("CampaignSurveyForms").InsertOneAsync(new BsonDocument
    {
        { "_id", id }, { "Name", "form " + id }, { "OrganizationId", Org }, { "JsonFormData", "{}" }, { "FeedbackCollectionStatus", collecting },
        { "CampaignIds", new BsonArray(campaignIds) }, { "CreateDate", DateTime.UtcNow }
    });

    private Task Answer(string formId, string leadId, DateTime at) => Coll("CampaignSurveyFormResponses").InsertOneAsync(new BsonDocument
    {
        { "_id", Guid.NewGuid().ToString() }, { "OrganizationId", Org }, { "CampaignId", "c1" }, { "CampaignSurveyFormId", formId }, { "LeadId", leadId }, { "JsonResponseData", "{}" }, { "CreateDate", at }
    });

    [Fact]
    public async Task GetCampaignCustomEventsCount_counts_clicks_by_source_and_needs_the_media()
    {
        // There are four events: two clicks and one open from button, and one click from link.
        var events = new[] { ("Click", "button"), ("Click", "button"), ("Click", "link"), ("Open", "button") }.Select(e => new BsonDocument
        {
            { "_id", Guid.NewGuid().ToString() }, { "OrganizationId", Org }, { "CampaignId", "c1" }, { "MediaId", "m1" }, { "EventType", e.Item1 }, { "EventSource", e.Item2 }
        });
        await Coll("ArcCampaignCustomEvents").InsertManyAsync(events);

        var (_, body) = await Send("GetCampaignCustomEventsCountCommand", new { CampaignId = "c1", MediaId = "m1" });
        // The expected 2 for button, not 3, shows that only Click events are counted; link gets
        // its single click.
        Assert.Equal(2, (int)body["Data"].Single(x => (string)x["EventSource"] == "button")["EventCount"]);
        Assert.Equal(1, (int)body["Data"].Single(x => (string)x["EventSource"] == "link")["EventCount"]);

        (_, body) = await Send("GetCampaignCustomEventsCountCommand", new { CampaignId = "c1", MediaId = "" });
        Assert.Contains(body["Errors"]["Errors"], e => (string)e["PropertyName"] == "MediaId");
    }

    [Fact]
    public async Task GetCampaignSurvey_reads_the_form_named_in_the_url_only_while_it_collects()
    {
        var open = Guid.NewGuid().ToString();
        var closed = Guid.NewGuid().ToString();
        await Form(open, true);
        await Form(closed, false);

        // The form is picked by the id inside FromUrl. A collecting form comes back with its name,
        // while the closed one gives null Data.
        var (_, body) = await Send("GetCampaignSurveyCommand", new { FromUrl = $"http://127.0.0.1/survey/{open}/lead/c1" });
        Assert.Equal("form " + open, (string)body["Data"]["Name"]);

        (_, body) = await Send("GetCampaignSurveyCommand", new { FromUrl = $"http://127.0.0.1/survey/{closed}/lead/c1" });
        Assert.Equal(JTokenType.Null, body["Data"].Type);
    }

    [Fact]
    public async Task GetCampaignSurveySubmissionInfo_counts_sent_surveys_and_responses()
    {
        var formId = Guid.NewGuid().ToString();
        var campaignId = Guid.NewGuid().ToString();
        await Form(formId, true, campaignId);
        // Two event log entries for the form's campaign count as two surveys sent, linked through
        // the CampaignIds stored on the form.
        await Coll("ArcCampaignLatestEventLogs").InsertManyAsync(new[] { 1, 2 }.Select(_ => new BsonDocument { { "_id", Guid.NewGuid().ToString() }, { "CampaignId", campaignId } }));
        await Answer(formId, "l1", DateTime.UtcNow);

        var (_, body) = await Send("GetCampaignSurveySubmissionInfoCommand", new { ItemId = formId });

        Assert.Equal(2, (long)body["TotalSurveySent"]);
        Assert.Equal(1, (long)body["TotalResponsesRecorded"]);
    }

    [Fact]
    public async Task GetCampaignSurveys_lists_the_organizations_forms()
    {
        await Form(Guid.NewGuid().ToString(), true);
        await Form(Guid.NewGuid().ToString(), false);

        // Of the two forms stored here only one collects, so the filter leaves a total of one.
        var (_, body) = await Send("GetCampaignSurveysCommand", new { Filter = "{ FeedbackCollectionStatus: true }" });

        Assert.Equal(1, (long)body["TotalCount"]);
        Assert.True((bool)Assert.Single(body["Data"])["FeedbackCollectionStatus"]);
    }

    [Fact]
    public async Task GetCampaignSurveySubmissions_joins_the_answering_lead_searches_its_name_and_counts_all_pages()
    {
        var formId = Guid.NewGuid().ToString();
        foreach (var lastName in new[] { "Lovelace", "Byron", "King" })
        {
            var leadId = Guid.NewGuid().ToString();
            await Coll("ArcLeads").InsertOneAsync(new BsonDocument { { "_id", leadId }, { "FirstName", "Ada" }, { "LastName", lastName } });
            await Answer(formId, leadId, DateTime.UtcNow);
        }
        // A response whose lead does not exist cannot be joined and is left out, so the total
        // counts only the three real leads.
        await Answer(formId, "no-such-lead", DateTime.UtcNow);

        // SearchKey "ada" matches "Ada" regardless of case. With three matches, PageSize 2 and
        // PageNumber 1 return the single remaining item while TotalCount stays 3.
        var (_, body) = await Send("GetCampaignSurveySubmissionsCommand", new { SearchKey = "ada", PageNumber = 1, PageSize = 2, Filter = $"{{ CampaignSurveyFormId: '{formId}' }}" });

        Assert.Equal(3, (long)body["TotalCount"]);
        Assert.Equal("Ada", (string)Assert.Single(body["Data"])["FirstName"]);
    }

    [Fact]
    public async Task GetCampaignSurveySubmissionsOverTheTime_counts_responses_per_day()
    {
        var formId = Guid.NewGuid().ToString();
        var day = new DateTime(2024, 3, 4, 0, 0, 0, DateTimeKind.Utc);
        await Answer(formId, "l1", day.AddHours(10));
        await Answer(formId, "l2", day.AddDays(1).AddHours(10));
        await Answer(formId, "l3", day.AddDays(1).AddHours(11));

        // ToDateTime is midnight of the second day, yet the responses at 10:00 and 11:00 that day
        // are counted, so that day is taken whole. The two days give counts 1 and 2.
        var (_, body) = await Send("GetCampaignSurveySubmissionsOverTheTimeCommand", new { ChartView = "Day", FromDateTime = day, ToDateTime = day.AddDays(1), Filter = $"{{ CampaignSurveyFormId: '{formId}' }}" });

        Assert.Equal(new long[] { 1, 2 }, body["Data"].Select(x => (long)x["Count"]));
    }

    [Fact]
    public async Task GetCampaignTemplatePlaceholders_keeps_the_additional_attribute_placeholders()
    {
        await Coll("ArcCampaignConfigs").InsertOneAsync(new BsonDocument
        {
            { "_id", Guid.NewGuid().ToString() }, { "OrganizationId", Org },
            { "PlaceHolders", new BsonDocument { { "AdditionalAttributes.Size", "{{size}}" }, { "FirstName", "{{first}}" } } }
        });

        var (_, body) = await Send("GetCampaignTemplatePlaceholdersCommand", new { });

        // Of the two placeholders only the AdditionalAttributes entry comes back, with value
        // {{size}}; FirstName is left out.
        Assert.Equal("{{size}}", (string)Assert.Single(((JObject)body["Data"]).Properties()).Value);
    }
}
