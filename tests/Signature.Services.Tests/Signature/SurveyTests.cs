/*
 * Seeds a campaign, a survey form with one radio group and one text question, and a lead. It then
 * sends the survey commands with a FromUrl whose last three path segments are the form, campaign
 * and lead ids. Saving stores one response per lead and form and counts the chosen options on the
 * form. Checking answers with an error until a response exists, and updating the counts re-reads a
 * stored response. Errors come back as text in the Error field of a 200 response.
 */
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Signature;

[Collection("service")]
public class SurveyTests
{
    private readonly ServiceFixture _service;

    public SurveyTests(ServiceFixture service) => _service = service;

    private const string Url = "https://app.test/survey/form1/camp1/lead1";

    /// <summary>
    /// The campaign belongs to the seeded organization, which the saved response is expected to
    /// carry, and FeedbackCollectionStatus is set to true on the form.
    /// </summary>
    private Seed Survey()
    {
        var seed = new Seed(_service);
        seed.Of<BsonDocument>("ArcCampaigns").InsertOne(new BsonDocument { { "_id", "camp1" }, { "OrganizationId", seed.Org }, { "Name", "Spring" } });
        seed.Of<CampaignSurveyForm>().InsertOne(new CampaignSurveyForm { ItemId = "form1", Name = "Poll", FeedbackCollectionStatus = true,
            JsonFormData = "{\"pages\":[{\"elements\":[{\"type\":\"radiogroup\",\"name\":\"q1\"},{\"type\":\"text\",\"name\":\"q2\"}]}]}" });
        seed.Of<BsonDocument>("ArcLeadAndTimeLines").InsertOne(new BsonDocument { { "_id", "lead1" }, { "Email", "lead@acme.test" } });
        return seed;
    }

    [Fact]
    public async Task SaveCampaignSurveySubmission_stores_the_answer_once_and_counts_the_chosen_options()
    {
        var seed = Survey();
        var answer = new { FromUrl = Url, JsonResponseData = "{\"q1\":\"yes\",\"q2\":\"free text\"}" };
        var (status, body) = await _service.Send("commands", "SaveCampaignSurveySubmissionCommand", answer, seed.Context());
        Assert.Equal(200, status);
        Assert.Null((string)body["Error"]);
        var response = seed.Of<BsonDocument>("CampaignSurveyFormResponses").Find(_ => true).Single();
        Assert.Equal(("camp1", "form1", "lead1", seed.Org), (response["CampaignId"].AsString, response["CampaignSurveyFormId"].AsString, response["LeadId"].AsString, response["OrganizationId"].AsString));
        // Only q1, the radio group, is counted; the free text answer to q2 produces no option
        // entry.
        var option = seed.Of<CampaignSurveyForm>().Find(_ => true).Single().OptionResponses.Single();
        Assert.Equal(("q1", "yes", 1), (option.Name, option.OptionResponsesCount.Single().Value, option.OptionResponsesCount.Single().Count));

        (_, body) = await _service.Send("commands", "SaveCampaignSurveySubmissionCommand", answer, seed.Context());
        // Repeating the same submission is rejected with a generic message and stores nothing
        // more.
        Assert.Equal("An error has been occurred.", (string)body["Error"]);
        Assert.Equal(1, seed.Of<BsonDocument>("CampaignSurveyFormResponses").CountDocuments(_ => true));
    }

    [Fact]
    public async Task CheckCampaignSurveySubmission_tells_whether_the_lead_has_answered()
    {
        var seed = Survey();
        var (status, body) = await _service.Send("commands", "CheckCampaignSurveySubmissionCommand", new { FromUrl = Url }, seed.Context());
        Assert.Equal(200, status);
        // No response exists yet, so the check fails with the same generic error used for a
        // duplicate save.
        Assert.Equal("An error has been occurred.", (string)body["Error"]);
        seed.Of<BsonDocument>("CampaignSurveyFormResponses").InsertOne(new BsonDocument { { "_id", "r1" }, { "CampaignId", "camp1" }, { "CampaignSurveyFormId", "form1" }, { "LeadId", "lead1" } });
        (_, body) = await _service.Send("commands", "CheckCampaignSurveySubmissionCommand", new { FromUrl = Url }, seed.Context());
        Assert.Null((string)body["Error"]);
        (_, body) = await _service.Send("commands", "CheckCampaignSurveySubmissionCommand", new { FromUrl = "" }, seed.Context());
        // An empty FromUrl is refused with an error naming From Url.
        Assert.Contains("From Url", (string)body["Error"]);
    }

    [Fact]
    public async Task UpdateCampaignSurveyOptionResponsesCount_adds_a_response_to_the_counts_or_says_it_is_missing()
    {
        var seed = Survey();
        seed.Of<BsonDocument>("CampaignSurveyFormResponses").InsertOne(new BsonDocument { { "_id", "r1" }, { "CampaignSurveyFormId", "form1" }, { "JsonResponseData", "{\"q1\":\"no\"}" } });
        // Each update adds the stored response to the counts again, so two calls on one response
        // leave the count for no at 2.
        for (var i = 0; i < 2; i++)
            Assert.Null((string)(await _service.Send("commands", "UpdateCampaignSurveyOptionResponsesCountCommand", new { ItemId = "r1" }, seed.Context())).Body["Error"]);
        Assert.Equal(2, seed.Of<CampaignSurveyForm>().Find(_ => true).Single().OptionResponses.Single().OptionResponsesCount.Single(x => x.Value == "no").Count);
        var (_, body) = await _service.Send("commands", "UpdateCampaignSurveyOptionResponsesCountCommand", new { ItemId = "missing" }, seed.Context());
        Assert.Equal("Response is not found.", (string)body["Error"]);
    }
}
