/*
 * Tests the marketplace subscription onboarding, the organization lookup that follows a
 * subscription, and the user import validation, all on a private tenant database. The onboarding
 * tests send subscription events built by one helper. The lookup tests seed a chain of documents:
 * the marketplace action, the company, the user, a connection from user to person, and the person.
 * Results are checked in the stored documents, and for the import in the fixture's platform call
 * log and in an uploaded result workbook.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Jobs;

[Collection("service")]
public class MarketplaceTests
{
    private readonly ServiceFixture _service;
    private readonly string _tenant = "t-" + Guid.NewGuid().ToString("N");
    private readonly string _org = Guid.NewGuid().ToString();

    public MarketplaceTests(ServiceFixture service) => _service = service;

    private object Context => new { TenantId = _tenant, OrganizationId = _org, UserId = Guid.NewGuid().ToString(), Roles = new[] { "admin" } };

    private IMongoCollection<BsonDocument> Collection(string name) =>
        new MongoClient($"mongodb://127.0.0.1:{_service.Mongo.Port}").GetDatabase(_tenant).GetCollection<BsonDocument>(name);

    /// <summary>
    /// customerId is set to the test's organization id, which is how the stored action gets its
    /// OrganizationId and the lookup finds it.
    /// </summary>
    private object Subscription(string action, string customerName = "Customer") => new
    {
        subscriptionId = "sub-1", customerId = _org, customerName, initiatedById = "i", initiatedByName = "I", initiatedByEmail = "i@127.0.0.1",
        planId = "p", planName = "Advanced (eIDAS)", action, timeStamp = DateTime.UtcNow,
    };

    [Fact]
    public async Task OnboardingSubscription_stores_a_new_subscription_and_asks_for_its_organization()
    {
        var (status, body) = await _service.Send("commands", "OnboardingSubscriptionCommand", Subscription("SubscriptionCreated"), Context);

        Assert.True(status == 200, body?.ToString());
        Assert.True((bool)body["Success"]);
        // The stored action is found by the organization id taken from customerId, and it keeps
        // the action and subscription id from the event.
        var stored = await Collection("RalnovoMarketplaceActions").Find(new BsonDocument("OrganizationId", _org)).SingleAsync();
        Assert.Equal("SubscriptionCreated", stored["Action"].AsString);
        Assert.Equal("sub-1", stored["SubscriptionId"].AsString);
    }

    [Theory]
    [InlineData("", "customerName")]                            // empty required field
    [InlineData("Customer", "Subscription not found")]          // update of an unknown subscription
    public async Task OnboardingSubscription_refuses_an_incomplete_event_or_an_unknown_subscription(string customerName, string error)
    {
        // Both rows send a cancellation, which needs an existing subscription, so a complete event
        // fails as well.
        var (status, body) = await _service.Send("commands", "OnboardingSubscriptionCommand", Subscription("SubscriptionCancelled", customerName), Context);

        Assert.True(status == 200, body?.ToString());
        Assert.False((bool)body["Success"]);
        // Joining PropertyName and ErrorMessage lets one Contains check match a field name in the
        // first row and a message in the second.
        Assert.Contains(body["Errors"]["Errors"], e => ((string)e["PropertyName"] + (string)e["ErrorMessage"]).Contains(error));
    }

    [Fact]
    public async Task GetIgb2bSpecific_adds_a_subscribed_organization_and_its_roles_to_the_user()
    {
        var userId = Guid.NewGuid().ToString();
        // The plan name on the subscription is what decides the role granted below.
        await Collection("RalnovoMarketplaceActions").InsertOneAsync(new BsonDocument { { "_id", Guid.NewGuid().ToString() }, { "OrganizationId", _org }, { "Action", "SubscriptionCreated" }, { "PlanName", "Advanced (eIDAS)" } });
        await Collection("ArcCompanys").InsertOneAsync(new BsonDocument { { "_id", _org }, { "Name", "Org" } });
        await Collection("Users").InsertOneAsync(new BsonDocument { { "_id", userId }, { "UserName", "m@127.0.0.1" }, { "Roles", new BsonArray { "appuser" } } });
        var personId = Guid.NewGuid().ToString();
        // The connection links the user, as parent, to the person, as child; the person also has
        // an empty organization list for the command to fill.
        await Collection("Connections").InsertOneAsync(new BsonDocument { { "_id", Guid.NewGuid().ToString() }, { "ParentEntityID", userId }, { "ParentEntityName", "User" }, { "ChildEntityID", personId } });
        await Collection("Persons").InsertOneAsync(new BsonDocument { { "_id", personId }, { "Email", "m@127.0.0.1" }, { "CreatedBy", userId }, { "OrganizationList", new BsonArray() }, { "Roles", new BsonArray { "appuser" } } });

        var (status, body) = await _service.Send("commands", "GetIgb2bSpecificCommand", new { UserId = userId, UserName = "m@127.0.0.1" }, Context);

        Assert.True(status == 200, body?.ToString());
        Assert.Equal(_org, (string)body["OrganizationId"]);
        var person = await Collection("Persons").Find(new BsonDocument("CreatedBy", userId)).SingleAsync();
        // The subscribed organization is written as the first entry of the person's
        // OrganizationList.
        Assert.Equal(_org, person["OrganizationList"][0]["OrganizationId"].AsString);
        var roles = (await Collection("Users").Find(new BsonDocument("_id", userId)).SingleAsync())["Roles"].AsBsonArray.Select(r => r.AsString);
        // The plan grants a role scoped to the organization, "esigadvance_" followed by its id,
        // added next to the user's existing roles.
        Assert.Contains("esigadvance_" + _org, roles);
    }

    [Fact]
    public async Task GetIgb2bSpecific_leaves_an_organization_without_subscription_alone()
    {
        var (status, body) = await _service.Send("commands", "GetIgb2bSpecificCommand", new { UserId = "u", UserName = "m@127.0.0.1" }, Context);
        Assert.True(status == 200, body?.ToString());
        // When no subscription exists for the organization the command still returns 200, with an
        // empty OrganizationId.
        Assert.Equal("", (string)body["OrganizationId"]);
    }

    [Fact]
    public async Task ImportUsersValidation_looks_the_file_up_in_storage_queues_the_import_and_refuses_a_missing_file_id()
    {
        // A workbook named after the tenant is uploaded through the import test helpers, and the
        // returned id is what the command is asked to validate.
        var fileId = await Signature.ImportTests.UploadXlsx(_service, _tenant + ".xlsx", ["Email", "Role"]);
        var (status, body) = await _service.Send("commands", "ImportUsersValidationCommand", new { FileId = fileId }, Context);
        var (_, refused) = await _service.Send("commands", "ImportUsersValidationCommand", new { FileId = "" }, Context);

        Assert.True(status == 200, body?.ToString());
        Assert.True((bool)body);
        // The storage query for the file id in the platform log shows the command looked the file
        // up before queuing the import.
        Assert.Contains(_service.PlatformServicesLog.Split('\n'), l => l.Contains("StorageQuery/GetFiles") && l.Contains(fileId));
        // The import writes a result workbook named with the tenant and "_Import_Result.xlsx",
        // whose first row holds "Import Result" in its third cell.
        Assert.Equal("Import Result", Signature.ImportTests.UploadedSheet(_service, _tenant + "_Import_Result.xlsx").GetRow(0).GetCell(2).StringCellValue);
        // An empty file id is refused with a plain false answer.
        Assert.False((bool)refused);
    }
}
