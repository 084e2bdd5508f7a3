/*
 * Each test sends commands through the shared service fixture under a fresh AreaContext, then
 * checks the MongoDB documents the service leaves behind. The tests cover five cases: a scheduled
 * event that picks its job by process name, an integration event that is acted on only when it has
 * a correlation id, campaign analytics that count log events newer than a stored time, a lead's
 * shop change spreading roles to its orders and items, and removal of duplicate lead events for
 * the listed order ids. The Collection attribute puts the class in xunit's "service" collection,
 * which gives it the shared fixture and keeps it from running in parallel with other classes in
 * that collection.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using Xunit;

namespace Signature.Services.Tests.Areas;

[Collection("service")]
public class DispatchAndIssueTests
{
    private readonly ServiceFixture _fx;
    public DispatchAndIssueTests(ServiceFixture fx) => _fx = fx;

    [Fact]
    public async Task ScheduledEvent_runs_the_job_named_by_the_payload_and_ignores_unknown_names()
    {
        var ctx = new AreaContext(_fx);
        ctx.Seed("Users", new { _id = "u1", Email = "u1@example.com" });
        ctx.Seed("AccountDeletionRequests", new { _id = "r1", TargetUser = "u1", Status = "Requested", DeletionTime = DateTime.UtcNow.AddDays(-1), CreatedTime = DateTime.UtcNow.AddDays(-2) });
        // ProcessPayload is serialized on its own first, so the outer JSON carries it as a string
        // field, not as a nested object.
        string Payload(string name) => JsonConvert.SerializeObject(new { ProcessName = name, ProcessPayload = JsonConvert.SerializeObject(new { UserId = "u1", DeletionRequestId = "r1" }) });

        // An unknown process name must still answer 200 and leave request r1 at Requested.
        var (unknownStatus, _) = await _fx.Send("commands", "ScheduledEventCommand", new { Payload = Payload("NoSuchJob") }, ctx.Security);
        Assert.Equal(200, unknownStatus);
        Assert.Equal("Requested", ctx.Find("AccountDeletionRequests", "r1")["Status"].AsString);

        // The seeded DeletionTime lies a day in the past, and this time the named job must move r1
        // to Completed.
        var (status, body) = await _fx.Send("commands", "ScheduledEventCommand", new { Payload = Payload("AccountDeletionJob") }, ctx.Security);
        // The response body is the assertion message, so a failure shows what the service
        // answered.
        Assert.True(200 == status, body?.ToString());
        Assert.Equal("Completed", ctx.Find("AccountDeletionRequests", "r1")["Status"].AsString);
    }

    [Fact]
    public async Task ArcIntegrationEvent_forwards_a_valid_event_to_its_integration_handler()
    {
        var ctx = new AreaContext(_fx);
        ctx.Seed("MarketplacePackageDetails", new { _id = "p1", Name = "Free Trial", FeatureId = "esign", MarketplaceConfigurationId = "c1" });
        var payload = JsonConvert.SerializeObject(new { OrganizationId = ctx.OrgId, UserId = ctx.UserId });
        // The two sends differ only in CorrelationId. SecurityContext is the string of an empty
        // JSON object.
        object Event(string correlationId) => new { CorrelationId = correlationId, EventName = "insert-free-package-to-marketplace", SourceName = "arc", SecurityContext = "{}", Payload = payload };

        // The status of this first send, with an empty correlation id, is not checked. Only the
        // absence of any consumption detail is.
        await _fx.Send("commands", "ArcIntegrationEvent", Event(""), ctx.Security);
        Assert.Equal(0, ctx.C("MarketplaceConsumptionDetails").CountDocuments(FilterDefinition<BsonDocument>.Empty));

        var (status, body) = await _fx.Send("commands", "ArcIntegrationEvent", Event("c-1"), ctx.Security);
        Assert.True(200 == status, body?.ToString());
        // Single throws unless exactly one detail exists, so the second send must add one record
        // and no more.
        var detail = ctx.C("MarketplaceConsumptionDetails").Find(FilterDefinition<BsonDocument>.Empty).Single();
        Assert.Equal(ctx.OrgId, detail["OrganizationId"].AsString);
        Assert.Equal("p1", detail["MarketplacePackageId"].AsString);
    }

    [Fact]
    public async Task CampaignAnalytics_adds_the_campaigns_new_log_events_to_the_stored_counts()
    {
        var ctx = new AreaContext(_fx);
        var since = DateTime.UtcNow.AddHours(-1);
        // Priority holds the stored counts as a JSON string: Open is already 5, and DateTime is
        // one hour ago.
        ctx.Seed("ArcCampaigns", new { _id = "c1", Priority = JsonConvert.SerializeObject(new { Open = 5, DateTime = since }) });
        ctx.Seed("ArcCampaignLogs",
            new { _id = "l1", OrganizationId = ctx.OrgId, CampaignId = "c1", EventType = "Open", CreateDate = DateTime.UtcNow.AddMinutes(-5) },
            new { _id = "l2", OrganizationId = ctx.OrgId, CampaignId = "c1", EventType = "Open", CreateDate = DateTime.UtcNow.AddHours(-2) },
            new { _id = "l3", OrganizationId = ctx.OrgId, CampaignId = "c1", EventType = "Click", CreateDate = DateTime.UtcNow.AddMinutes(-5) },
            new { _id = "l4", OrganizationId = ctx.OrgId, CampaignId = "c2", EventType = "Open", CreateDate = DateTime.UtcNow.AddMinutes(-5) });

        var (status, _) = await _fx.Send("commands", "CampaignAnalyticsCommand", new { CampaignId = "c1" }, ctx.Security);

        Assert.Equal(200, status);
        var analytics = Newtonsoft.Json.Linq.JObject.Parse(ctx.Find("ArcCampaigns", "c1")["Priority"].AsString);
        // Worked: the stored 5 plus l1 gives 6. l2 is older than the stored DateTime and l4
        // belongs to campaign c2, so neither is counted.
        Assert.Equal(6, (int)analytics["Open"]);
        Assert.Equal(1, (int)analytics["Click"]);
        // Send has neither a stored count nor a log event, yet it must be written as 0.
        Assert.Equal(0, (int)analytics["Send"]);
    }

    [Fact]
    public async Task FixSpecificLeadShop_gives_the_lead_its_orders_and_items_the_shop_roles()
    {
        var ctx = new AreaContext(_fx);
        // The command's input names the lead only by an address inside its Emails array. The order
        // and the item point to the lead through CustomerId.
        ctx.Seed("TorveraLeads", new { _id = "l1", Shop = "Old", Emails = new[] { new { Email = "f@example.com" } } });
        ctx.Seed("TorveraOrders", new { _id = "o1", CustomerId = "l1" });
        ctx.Seed("TorveraItems", new { _id = "i1", CustomerId = "l1" });

        var (_, body) = await _fx.Send("commands", "FixSpecificLeadShopCommand", new { Data = new[] { new { Email = "f@example.com", ShopName = "Zurich", ShopId = "7" } } }, ctx.Security);

        Assert.True((bool)body);
        // The roles are admin plus countrymanager_ and siteeditor_ joined to ShopId 7.
        // Assert.Equal compares the sequences by position, so their order matters too.
        var roles = new[] { "admin", "countrymanager_7", "siteeditor_7" };
        Assert.Equal("Zurich", ctx.Find("TorveraLeads", "l1")["Shop"].AsString);
        Assert.Equal(roles, ctx.Find("TorveraLeads", "l1")["RolesAllowedToUpdate"].AsBsonArray.Select(x => x.AsString));
        Assert.Equal(roles, ctx.Find("TorveraOrders", "o1")["RolesAllowedToRead"].AsBsonArray.Select(x => x.AsString));
        Assert.Equal(roles, ctx.Find("TorveraItems", "i1")["RolesAllowedToRead"].AsBsonArray.Select(x => x.AsString));
    }

    [Fact]
    public async Task RemoveDuplicateLeadEvents_keeps_one_event_of_each_given_order()
    {
        var ctx = new AreaContext(_fx);
        // Lead l1 has o1 twice, o2 twice and o3 once.
        ctx.Seed("TorveraLeads", new { _id = "l1", Events = new[] { new { OrderId = "o1", Name = "A" }, new { OrderId = "o1", Name = "A" }, new { OrderId = "o2", Name = "B" }, new { OrderId = "o2", Name = "B" }, new { OrderId = "o3", Name = "C" } } });

        // EventIds is one comma-separated string, and it names only o1 and o3.
        var (_, body) = await _fx.Send("commands", "RemoveDuplicateLeadEventsCommand", new { EventIds = "o1,o3" }, ctx.Security);

        Assert.True((bool)body);
        // Worked: one copy of o1 is removed. Both copies of o2 stay because o2 was not listed. o3
        // had a single event and keeps it. The remaining order is o1, o2, o2, o3.
        Assert.Equal(new[] { "o1", "o2", "o2", "o3" }, ctx.Find("TorveraLeads", "l1")["Events"].AsBsonArray.Select(x => x["OrderId"].AsString));
    }

}
