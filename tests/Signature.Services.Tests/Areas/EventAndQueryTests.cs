/*
 * Runs event handlers and queries end to end through the fixture and checks both the returned body
 * and the documents they leave behind. Each test builds an AreaContext, seeds its collections and
 * sends an event, query or command with a caller security context. Notification builds the
 * NotificationEvent body, whose Payload is a JSON string rather than a nested object. The
 * GetResult test chains two calls: the key returned by SamlCommand becomes the correlation id of
 * GetResultQuery.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using Xunit;

namespace Signature.Services.Tests.Areas;

[Collection("service")]
public class EventAndQueryTests
{
    /// <summary>
    /// Events are expected to act only for this tenant: the other-tenant notification returns
    /// false, and the other-tenant invoice event returns true without doing anything.
    /// </summary>
    private const string EventTenant = "signature-tenant"; // ApiConfiguration:Tenant
    private const string FreeAppTenant = "874A6A2B-F0F5-43EB-A458-47C2C1A21231"; // Constants.Allowed_Tenants_Event
    private readonly ServiceFixture _fx;
    public EventAndQueryTests(ServiceFixture fx) => _fx = fx;

    /// <summary>
    /// The roles carry "admin_" followed by the org id, and the stored notification is expected to
    /// carry ctx.OrgId as its OrganizationId. Payload is serialized to a string here, so the
    /// handler receives text, not an object.
    /// </summary>
    private static object Notification(AreaContext ctx, string tenant, string key) => new
    {
        AuthData = new { TenantId = tenant, ctx.UserId, Roles = new[] { "appuser", "admin_" + ctx.OrgId } },
        Payload = JsonConvert.SerializeObject(new { ResponseKey = key, ResponseValue = "done" }),
    };

    private static long Count(AreaContext ctx, string collection, BsonDocument filter) => ctx.C(collection).CountDocuments(filter);

    [Fact]
    public async Task NotificationEvent_stores_a_notification_for_the_sender_unless_filtered()
    {
        var ctx = new AreaContext(_fx);

        // Three sends cover three cases: one accepted notification, the same key under a foreign
        // tenant, and a key that is expected to be filtered out. Only the first should return true
        // and store a row.
        var (status, body) = await _fx.Send("events", "NotificationEvent", Notification(ctx, EventTenant, "LeadImported"), ctx.Security);
        var (_, otherTenant) = await _fx.Send("events", "NotificationEvent", Notification(ctx, "other-tenant", "LeadImported"), ctx.Security);
        var (_, ignoredKey) = await _fx.Send("events", "NotificationEvent", Notification(ctx, EventTenant, "DocumentAddedEvent"), ctx.Security);

        Assert.Equal(200, status);
        Assert.True((bool)body);
        Assert.False((bool)otherTenant);
        Assert.False((bool)ignoredKey);
        // The whole collection is read and must hold exactly one row, which proves that neither
        // rejected event stored anything.
        var stored = ctx.C("ArcNotifications").Find(FilterDefinition<BsonDocument>.Empty).ToList();
        Assert.Equal(ctx.UserId, Assert.Single(stored)["UserId"].AsString);
        Assert.Equal(ctx.OrgId, stored[0]["OrganizationId"].AsString);
        // Payload went out as a JSON string but is read here as a subdocument, so the stored form
        // is expected to be parsed.
        Assert.Equal("LeadImported", stored[0]["Payload"]["ResponseKey"].AsString);
    }

    [Fact]
    public async Task NotificationEvent_with_an_admin_key_goes_to_the_other_company_admins()
    {
        var ctx = new AreaContext(_fx);
        // Admin builds a Person whose OrganizationList ties the given user to ctx.OrgId with the
        // given role.
        object Admin(string id, string userId, string role) => new { _id = id, CreatedBy = userId, OrganizationList = new[] { new { OrganizationId = ctx.OrgId, Role = role } } };
        // There are three candidates: the sender as companyadmin, another companyadmin and a
        // companyuser. Only admin-1 should receive the notification, because the sender is left
        // out and the companyuser is no admin.
        ctx.Seed("Persons", Admin("p0", ctx.UserId, "companyadmin"), Admin("p1", "admin-1", "companyadmin"), Admin("p2", "user-2", "companyuser"));

        var (_, body) = await _fx.Send("events", "NotificationEvent", Notification(ctx, EventTenant, "RequestingMarketplacePlanEvent"), ctx.Security);

        Assert.True((bool)body);
        var stored = ctx.C("ArcNotifications").Find(FilterDefinition<BsonDocument>.Empty).ToList();
        Assert.Equal("admin-1", Assert.Single(stored)["UserId"].AsString);
    }

    [Fact]
    public async Task PdfsFromHtmlCreated_mails_the_invoice_of_a_matching_consumption_detail()
    {
        var ctx = new AreaContext(_fx);
        // This security context uses EventTenant instead of ctx.Security, so the handler sees the
        // tenant it serves. The detail and the person below are written straight into that
        // tenant's database.
        var security = new { TenantId = EventTenant, OrganizationId = ctx.OrgId, ctx.UserId, Roles = new[] { "admin" } };
        var db = ctx.Db.Client.GetDatabase(EventTenant);
        // OutputFileId is the detail id plus a language suffix, and the cases below vary the id,
        // the suffix and Success one at a time.
        var detailId = Guid.NewGuid().ToString();
        db.GetCollection<BsonDocument>("MarketplaceConsumptionDetails").InsertOne(new { _id = detailId, Language = "en-US", CreatedBy = ctx.UserId, InvoiceNumber = "INV-1-N",
            Name = "Pro", PackageTenor = "Monthly", MarketplaceConfigurationId = "cfg", MarketplaceConsumptionSummaryId = "s1" }.ToBsonDocument());
        db.GetCollection<BsonDocument>("Persons").InsertOne(new { _id = "p-" + ctx.UserId, CreatedBy = ctx.UserId, Email = "buyer@example.com", FirstName = "B" }.ToBsonDocument());
        // Send returns the handler's boolean body. sc replaces the security context and falls back
        // to the EventTenant one.
        async Task<bool> Send(bool success, string fileId, object sc = null) => (bool)(await _fx.Send("events", "PdfsFromHtmlCreatedEvent", new { Success = success, OutputFileId = fileId }, sc ?? security)).Body;

        // Traced cases: "-en" with success matches the en-US detail and gives true. "-de" misses
        // the detail's language, Success false is refused, and an unknown id finds no detail, so
        // each of these gives false.
        Assert.True(await Send(true, detailId + "-en"));
        Assert.False(await Send(true, detailId + "-de"));
        Assert.False(await Send(false, detailId + "-en"));
        Assert.False(await Send(true, "missing-en"));
        Assert.True(await Send(false, "ignored-en", ctx.Security)); // another tenant: nothing to do
    }

    [Fact]
    public async Task UnreadNotificationCount_counts_the_callers_unread_notifications()
    {
        var ctx = new AreaContext(_fx);
        // n1 and n2 are the caller's unread notifications, n3 is already read and n4 belongs to
        // another user, so the expected count is 2.
        object N(string id, string user, bool read) => new { _id = id, UserId = user, OrganizationId = ctx.OrgId, MarkAsRead = read, CreatedTime = DateTime.UtcNow };
        ctx.Seed("ArcNotifications", N("n1", ctx.UserId, false), N("n2", ctx.UserId, false), N("n3", ctx.UserId, true), N("n4", "other", false));

        // The query type name is "String" and its body is an empty string, so the caller is known
        // only from the security context.
        var (status, body) = await _fx.Send("queries", "String", "", ctx.Security);

        Assert.Equal(200, status);
        Assert.Equal(2, (long)body["TotalCount"]);
    }

    [Fact]
    public async Task GetCalendarConfig_returns_the_config_of_the_callers_organization()
    {
        var ctx = new AreaContext(_fx);
        // cal2 belongs to another organization. The query body is empty, so the organization can
        // only come from the caller's context.
        ctx.Seed("ArcCalendarConfigs", new { _id = "cal1", OrganizationId = ctx.OrgId }, new { _id = "cal2", OrganizationId = "other" });

        var (status, body) = await _fx.Send("queries", "GetCalendarConfigQuery", new { }, ctx.Security);

        Assert.Equal(200, status);
        // The stored _id comes back as ItemId.
        Assert.Equal("cal1", (string)body["ArcCalendarConfig"]["ItemId"]);
    }

    [Fact]
    public async Task CheckIfExternalUser_is_true_only_for_organizations_with_a_created_subscription()
    {
        var ctx = new AreaContext(_fx);
        // org-2 has an action, but only SubscriptionCancelled, so the check must require
        // SubscriptionCreated and not just any action.
        ctx.Seed("RalnovoMarketplaceActions", new { _id = "a1", OrganizationId = ctx.OrgId, Action = "SubscriptionCreated" }, new { _id = "a2", OrganizationId = "org-2", Action = "SubscriptionCancelled" });

        var (_, yes) = await _fx.Send("queries", "CheckIfExternalUserQuery", new { OrganizationId = ctx.OrgId }, ctx.Security);
        var (_, no) = await _fx.Send("queries", "CheckIfExternalUserQuery", new { OrganizationId = "org-2" }, ctx.Security);

        Assert.True((bool)yes["Data"], yes.ToString());
        Assert.False((bool)no["Data"], no.ToString());
    }

    [Fact]
    public async Task GetResult_reads_the_value_stored_under_the_correlation_id()
    {
        var ctx = new AreaContext(_fx);
        // The key returned by SamlCommand is sent as MessageCoRrelationId, so the query has to
        // read back the SAMLRespose value stored under it.
        var (_, key) = await _fx.Send("commands", "SamlCommand", new { SAMLRespose = "<saml>result</saml>" }, ctx.Security);

        var (status, body) = await _fx.Send("queries", "GetResultQuery", new { MessageCoRrelationId = (string)key }, ctx.Security);

        Assert.Equal(200, status);
        Assert.Equal("<saml>result</saml>", (string)body);
    }
}
