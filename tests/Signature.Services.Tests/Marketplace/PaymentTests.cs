/*
 * Drives the marketplace payment commands through the service gateway and checks what they leave
 * behind: the HTTP status and result body, the requests in the platform-services log, and the
 * MarketPlaceTransactionLogs and MarketplaceConsumptionDetails collections. Each test seeds a
 * configuration and package where it needs them, sends a command and reads back. The payment
 * service refuses in these runs, so each test that reaches it ends unpaid with no plan created.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Marketplace;

[Collection("service")]
public class PaymentTests : MarketplaceBase
{
    public PaymentTests(ServiceFixture service) : base(service) { }

    [Fact]
    public async Task MarketplaceValidatePayment_comes_back_unpaid_and_creates_no_plan()
    {
        var (configId, packageId, consumptionId, paymentId) = (Id(), Id(), Id(), Id());
        await SeedConfig(configId);
        await SeedPackage(packageId, configId, consumptionId);

        // The gateway itself answers 200. The command's outcome, a 400 with its error list,
        // travels inside the body.
        var (status, body) = await Send("MarketplaceValidatePaymentCommand", new
        {
            PaymentInitializeId = paymentId, MarketplaceConfigurationId = configId,
            PaymentInfo = new[] { new { PackageId = packageId, ConsumptionId = consumptionId } }
        });

        Assert.Equal(200, status);
        Assert.Equal(400, (int)body["HttpStatusCode"]);
        Assert.Equal("Action has not been performed!", (string)body["Errors"]["Errors"][0]["ErrorMessage"]);
        // The platform-services log builds up over every test in the collection, so this test's
        // request is picked out by its payment id. Single also fails if that id reached the
        // payment service more than once.
        Assert.Contains("/PaymentService/PaymentCommand/ValidatePayment", Service.PlatformServicesLog.Split('\n').Single(l => l.Contains(paymentId)));
        var log = await Coll("MarketPlaceTransactionLogs").Find(new BsonDocument("PaymentInitializeId", paymentId)).SingleAsync();
        Assert.False(log["Success"].AsBoolean);
        // A failed validation must leave no consumption detail, that is no plan, behind.
        Assert.Equal(0, await Coll("MarketplaceConsumptionDetails").CountDocumentsAsync(FilterDefinition<BsonDocument>.Empty));
    }

    [Fact]
    public async Task MarketplaceValidatePayment_for_an_unknown_config_is_refused_before_the_payment_service()
    {
        var paymentId = Id();
        // Both the configuration id and the empty ConsumptionId are invalid here, so the test
        // expects both errors in one answer.
        var (_, body) = await Send("MarketplaceValidatePaymentCommand", new
        {
            PaymentInitializeId = paymentId, MarketplaceConfigurationId = Id(), PaymentInfo = new[] { new { PackageId = Id(), ConsumptionId = "" } }
        });

        Assert.Equal(400, (int)body["HttpStatusCode"]);
        var errors = body["Errors"]["Errors"].Select(e => (string)e["ErrorMessage"]).ToList();
        Assert.Contains("MarketplaceConfigurationId is not found", errors);
        Assert.Contains(body["Errors"]["Errors"], e => ((string)e["PropertyName"]).EndsWith("ConsumptionId"));
        // The payment id never appears in the log, which shows that validation stopped the command
        // before any payment-service call.
        Assert.DoesNotContain(paymentId, Service.PlatformServicesLog);
    }

    [Fact]
    public async Task MarketplaceMakePayment_sends_the_amount_to_the_payment_provider_which_refuses()
    {
        var (configId, packageId, consumptionId) = (Id(), Id(), Id());
        await SeedConfig(configId);
        await SeedPackage(packageId, configId, consumptionId);

        var (_, body) = await Send("MarketplaceMakePaymentCommand", new
        {
            MarketplaceConfigurationId = configId, RememberCard = true, PaymentInfo = new[] { new { PackageId = packageId, ConsumptionId = consumptionId } }
        });

        Assert.Equal(400, (int)body["HttpStatusCode"]);
        // Only the start of the request body is matched, vendor and amount, so later fields may
        // vary. The amount is not in the command, so the service takes it from stored data.
        Assert.Contains("/PaymentService/PaymentCommand/MakePayment {\"paymentVendor\":\"STRIPE\",\"amount\":10.77", Service.PlatformServicesLog);
        // The stored Command text contains the configuration id, so a regular expression on it
        // finds this test's log when there is no payment id to search by.
        var log = await Coll("MarketPlaceTransactionLogs").Find(new BsonDocument("Command", new BsonRegularExpression(configId))).SingleAsync();
        Assert.False(log["Success"].AsBoolean);
    }

    [Fact]
    public async Task CheckArcMarketplaceValidity_starts_a_payment_for_the_subscribed_plan_and_nothing_is_paid()
    {
        var (configId, packageId, consumptionId) = (Id(), Id(), Id());
        // Before any action is stored, the command reports that it has nothing to act on.
        var (_, body) = await Send("CheckArcMarketplaceValidityCommand", new { });
        Assert.Equal("No action found!", (string)body["Errors"]["Errors"][0]["ErrorMessage"]);

        await SeedConfig(configId);
        await SeedPackage(packageId, configId, consumptionId, name: "Gold");
        // A SubscriptionCreated action whose product name carries the configuration id and whose
        // plan name matches the seeded package.
        await Coll("RalnovoMarketplaceActions").InsertOneAsync(new BsonDocument
        {
            { "_id", Id() }, { "OrganizationId", Org }, { "Action", "SubscriptionCreated" }, { "ProductName", "App " + configId },
            { "PlanName", "Gold" }, { "BillingPeriod", "Monthly" }
        });

        (_, body) = await Send("CheckArcMarketplaceValidityCommand", new { });

        Assert.Contains(Service.PlatformServicesLog.Split('\n'), l => l.Contains("/PaymentCommand/MakePayment") && l.Contains("\"rememberCard\":true"));
        // A missing Data property and an explicit JSON null both count as no result.
        Assert.Equal(JTokenNull, body["Data"]?.Type ?? JTokenNull);
        Assert.Equal(0, await Coll("MarketplaceConsumptionDetails").CountDocumentsAsync(FilterDefinition<BsonDocument>.Empty));
    }

    /// <summary>
    /// Keeps the null-type comparison above short.
    /// </summary>
    private const Newtonsoft.Json.Linq.JTokenType JTokenNull = Newtonsoft.Json.Linq.JTokenType.Null;
}
