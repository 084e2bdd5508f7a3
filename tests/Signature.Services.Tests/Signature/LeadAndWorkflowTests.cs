/*
 * Drives two commands through the running service against a fresh Seed tenant, then reads that
 * tenant's MongoDB collections to check what the commands wrote. The lead test seeds one
 * subscribed lead and sends an unsubscribe event. The workflow test seeds an instance, the email
 * template its data context points to and the instance's activity log. It then skips the instance
 * and follows the new instance id from the response back into all three collections.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Signature;

[Collection("service")]
public class LeadAndWorkflowTests
{
    private readonly ServiceFixture _service;

    public LeadAndWorkflowTests(ServiceFixture service) => _service = service;

    [Fact]
    public async Task LeadUpdate_records_the_campaign_event_and_its_subscription_change()
    {
        var seed = new Seed(_service);
        var leads = seed.Of<BsonDocument>("ArcLeads");
        leads.InsertOne(new BsonDocument { { "_id", "lead1" }, { "IsCampaignSubscribed", true } });
        // The unsubscribe action is expected to clear IsCampaignSubscribed and to append one entry
        // to LeadEventSummaries that carries the event's action type and email.
        var (status, body) = await _service.Send("commands", "LeadUpdateCommand", new { LeadId = "lead1", LeadEvent = new { ActionType = "unsubscribe", Email = "l@acme.test", FiredAt = "2024-05-01T10:00:00Z" } }, seed.Context());
        Assert.Equal(200, status);
        Assert.True((bool)body);
        var lead = leads.Find(_ => true).Single();
        Assert.False(lead["IsCampaignSubscribed"].AsBoolean);
        var summary = lead["LeadEventSummaries"].AsBsonArray.Single();
        Assert.Equal(("unsubscribe", "l@acme.test"), (summary["ActionType"].AsString, summary["Email"].AsString));
    }

    [Fact]
    public async Task SkipWorkFlow_copies_the_instance_its_templates_and_its_log()
    {
        var seed = new Seed(_service);
        // The data context entry names EmailTemplate and t1, which is how the skip finds the
        // template to copy; the copy's id must replace t1 in the new instance's context.
        var mailContext = new BsonDocument { { "k", "mail" }, { "v", new BsonDocument { { "EntityName", "EmailTemplate" }, { "ItemId", "t1" } } } };
        seed.Of<BsonDocument>("WorkflowInstences").InsertOne(new BsonDocument { { "_id", "wi1" }, { "WorkflowId", "wf1" }, { "ActivityType", "Approval" }, { "DataContext", new BsonArray { mailContext } } });
        seed.Of<BsonDocument>("EmailTemplates").InsertOne(new BsonDocument { { "_id", "t1" }, { "Subject", "Hello" } });
        seed.Of<BsonDocument>("WorkflowInstanceActivityLogs").InsertOne(new BsonDocument { { "_id", "log1" }, { "WorkflowInstanceId", "wi1" }, { "TemplateId", "t1" } });

        var (status, body) = await _service.Send("commands", "SkipWorkFlowCommand", new { WorkFlowInstanceId = "wi1", WorkFlowId = "wf1" }, seed.Context());
        Assert.Equal(200, status);
        Assert.Equal("wf1", (string)body["WorkFlowId"]);
        var newId = (string)body["WorkFlowInstanceId"];
        var instance = seed.Of<BsonDocument>("WorkflowInstences").Find(Builders<BsonDocument>.Filter.Eq("_id", newId)).Single();
        Assert.Equal("wf1", instance["WorkflowId"].AsString);
        // Excluding t1 and calling Single asserts that the skip made exactly one template copy.
        var newTemplate = seed.Of<BsonDocument>("EmailTemplates").Find(Builders<BsonDocument>.Filter.Ne("_id", "t1")).Single();
        Assert.Equal(newTemplate["_id"], instance["DataContext"][0]["v"]["ItemId"]);
        var log = seed.Of<BsonDocument>("WorkflowInstanceActivityLogs").Find(Builders<BsonDocument>.Filter.Eq("WorkflowInstanceId", newId)).Single();
        Assert.Equal(newTemplate["_id"].AsString, log["TemplateId"].AsString);

        (_, body) = await _service.Send("commands", "SkipWorkFlowCommand", new { WorkFlowInstanceId = "missing", WorkFlowId = "wf1" }, seed.Context());
        // An unknown instance id does not fail the request; both ids in the response come back as
        // the literal Error.
        Assert.Equal(("Error", "Error"), ((string)body["WorkFlowId"], (string)body["WorkFlowInstanceId"]));
    }
}
