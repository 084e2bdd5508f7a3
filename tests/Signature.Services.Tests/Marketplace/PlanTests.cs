/*
 * Exercises the commands and the integration event that create and manage marketplace plans:
 * storing custom packages, granting the free trial, turning features on, generating invoice PDFs,
 * recording package requests and switching auto-renewal. Each test seeds the documents it needs
 * through the base class helpers, sends a request, then reads the stored collections or the
 * platform-services log. Most tests also send a second, invalid request to check the shape of the
 * error that comes back.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using Xunit;

namespace Signature.Services.Tests.Marketplace;

[Collection("service")]
public class PlanTests : MarketplaceBase
{
    public PlanTests(ServiceFixture service) : base(service) { }

    /// <summary>
    /// Lists every consumption detail, that is every plan, of the test organization. The
    /// free-package tests expect exactly one.
    /// </summary>
    private Task<List<BsonDocument>> Plans() =>
        Coll("MarketplaceConsumptionDetails").Find(new BsonDocument("OrganizationId", Org)).ToListAsync();

    [Fact]
    public async Task InsertPackageDetails_stores_one_package_a_line_with_the_tax_of_the_unit_package()
    {
        var (configId, unitId) = (Id(), Id());
        // Seeds the package under the same configuration id that the command below uses.
        await SeedPackage(unitId, configId, Id());
        // One package-detail line should produce exactly one stored package id.
        var (_, body) = await Send("InsertPackageDetailsCommand", new
        {
            Region = "CH", Period = "Yearly", MainFeatureId = "main-x", MarketplaceConfigurationId = configId,
            PackageDetails = new[] { new { FeatureName = "Signature", FeatureId = "feature-y", Quentity = 50, QuantityDescriptionKey = "signatures", Price = 99.0, FeatureDetailKey = "SIGN" } }
        });

        var packageId = (string)Assert.Single(body["PackageIds"]);
        var stored = await Coll("MarketplacePackageDetails").Find(new BsonDocument("_id", packageId)).SingleAsync();
        // A package built from detail lines is stored under the name Custom.
        Assert.Equal("Custom", stored["Name"].AsString);
        var consumption = stored["ConsumptionDetails"][0];
        // Period Yearly becomes 365 days.
        Assert.Equal(365, consumption["TimeInDays"].AsInt32);
        // 7.7 appears nowhere in the command, so the service takes the tax from stored data rather
        // than from the request.
        Assert.Equal(7.7, consumption["TaxInPercentage"].AsDouble);
        // Quantity and description key are joined with a space: Quentity 50 and signatures give
        // "50 signatures".
        Assert.Equal("50 signatures", consumption["QuantityDescriptionKey"].AsString);

        (_, body) = await Send("InsertPackageDetailsCommand", new { Region = "CH", MainFeatureId = "main-x", MarketplaceConfigurationId = configId });
        // The same command without Period fails validation on that property.
        Assert.Contains(body["Errors"]["Errors"], e => (string)e["PropertyName"] == "Period");
    }

    [Fact]
    public async Task InsertMarketplaceFreePackage_gives_the_organization_the_free_trial_and_tries_to_turn_its_features_on()
    {
        await SeedPackage(Id(), Id(), Id(), name: "Free Trial");

        // OrganizationId and UserId both travel in the command body.
        var (_, body) = await Send("InsertMarketplaceFreePackageCommand", new { OrganizationId = Org, UserId });

        // Success here means no error value at all, not an empty list.
        Assert.Equal(Newtonsoft.Json.Linq.JTokenType.Null, body["Errors"].Type);
        var plan = Assert.Single(await Plans());
        Assert.Equal(0.0, plan["Price"].AsDouble);
        Assert.True(plan["IsActive"].AsBoolean);
        // Granting the trial writes exactly one transaction log for the organization.
        Assert.Equal(1, await Coll("MarketPlaceTransactionLogs").CountDocumentsAsync(new BsonDocument("OrganizationId", Org)));

        (_, body) = await Send("InsertMarketplaceFreePackageCommand", new { OrganizationId = Org });
        // Without UserId the errors come back as a plain list of strings, not as the nested error
        // objects that other commands return.
        Assert.Equal("UserId is required", (string)body["Errors"][0]);
    }

    [Fact]
    public async Task ArcIntegrationEvent_insert_free_package_to_marketplace_gives_the_free_trial()
    {
        await SeedPackage(Id(), Id(), Id(), name: "free trial");
        // The event carries the command as a JSON string in Payload, not as a nested object. The
        // package above is seeded with a lower-case name, unlike in the command test.
        var payload = JsonConvert.SerializeObject(new { OrganizationId = Org, UserId });

        var (_, body) = await Send("ArcIntegrationEvent", new { CorrelationId = Id(), EventName = "insert-free-package-to-marketplace", SourceName = "arc", SecurityContext = "{}", Payload = payload });

        // The event endpoint answers with a bare boolean.
        Assert.True((bool)body);
        Assert.Single(await Plans());
    }

    [Fact]
    public async Task TurnOnFeature_finds_no_licence_to_extend_and_logs_the_attempt_and_an_unknown_plan_fails()
    {
        var (configId, packageId, planId) = (Id(), Id(), Id());
        await SeedPackage(packageId, configId, Id());
        // A non-recurring plan that expires in 30 days, tied to the package just seeded.
        await SeedPlan(planId, configId, DateTime.UtcNow.AddDays(30), recurring: false, packageId);

        // The plan id doubles as PaymentInitializeId, so the transaction log can be found by it
        // below.
        await Send("TurnOnFeatureCommand", new { PlanIds = new[] { planId }, PaymentInitializeId = planId });
        var log = await Coll("MarketPlaceTransactionLogs").Find(new BsonDocument("PaymentInitializeId", planId)).SingleAsync();
        Assert.Equal(Org, log["OrganizationId"].AsString);
        // No feature licence exists, so nothing is extended and ArcFeatureLicensings stays empty.
        Assert.Equal(0, await Coll("ArcFeatureLicensings").CountDocumentsAsync(FilterDefinition<BsonDocument>.Empty));

        // A plan id that matches nothing makes the whole command fail.
        var (_, body) = await Send("TurnOnFeatureCommand", new { PlanIds = new[] { Id() } });
        Assert.Equal("Failed to turn on features", (string)body["Errors"]["Errors"][0]["ErrorMessage"]);
    }

    [Fact]
    public async Task GeneratePDF_asks_the_pdf_generator_for_one_invoice_a_plan_and_language()
    {
        var (planId, packageId) = (Id(), Id());
        await SeedPlan(planId, Id(), DateTime.UtcNow.AddDays(30), recurring: false, packageId);
        // The company record is keyed by the organization id.
        await Coll("ArcCompanys").InsertOneAsync(new BsonDocument { { "_id", Org }, { "Name", "Org" } });
        // The text keys listed here are each mapped to themselves in the stored language file, so
        // the template gets a value for every one of them.
        var texts = new[] { "COMPANY_NAME", "POSTBOX_ADDRESS", "COMPANY_ADDRESS", "INVOICE", "ROAD_NO", "PAYMENT_DATE", "TRANSACTION_ID", "DESCRIPTION", "SERVICE_PERIOD", "TOTAL", "PACKAGE", "CURRENCY", "SUBTOTAL", "TAX_PERCENTAGE", "TOTAL_CAPITALIZE", "PAYMENT_METHOD", "CREDIT_CARD_ENDING_IN" };
        // A single arc-marketplace language file, in en.
        await Coll("UilmFiles").InsertOneAsync(new BsonDocument { { "_id", Id() }, { "ModuleName", "arc-marketplace" }, { "Language", "en" }, { "Content", JsonConvert.SerializeObject(texts.ToDictionary(x => x, x => x)) } });

        var (_, body) = await Send("GeneratePDFCommand", new { PlanIds = new[] { planId }, PaymentInitializeId = planId });

        Assert.True((bool)body["Errors"]["IsValid"]);
        // The PDF is named after plan and language: for plan abc in en the request carries abc-en.
        Assert.Contains(Service.PlatformServicesLog.Split('\n'), l => l.Contains("/CreatePdfsFromHtmlUsingTemplateEngine") && l.Contains(planId + "-en"));
        // The run is recorded as successful against the payment id.
        Assert.True((await Coll("MarketPlaceTransactionLogs").Find(new BsonDocument("PaymentInitializeId", planId)).SingleAsync())["Success"].AsBoolean);
    }

    [Fact]
    public async Task RequestMarketplacePackage_stores_the_request_once_and_refuses_a_repeat()
    {
        var (configId, packageId, consumptionId) = (Id(), Id(), Id());
        var command = new
        {
            MarketplaceConfigurationId = configId, MarketplacePackageId = packageId, MarketplacePackageConsumptionId = consumptionId,
            DataContext = new { SenderName = "U", AppName = "Signature", PackageName = "Gold", Tenor = "Monthly", OrgName = "Org" }
        };

        // The first request is accepted and stored with the caller's organization.
        var (_, body) = await Send("RequestMarketplacePackageCommand", command);
        Assert.Equal(200, (int)body["HttpStatusCode"]);
        var request = await Coll("MarketplaceRequests").Find(new BsonDocument("MarketplacePackageId", packageId)).SingleAsync();
        Assert.Equal(Org, request["OrganizationId"].AsString);

        (_, body) = await Send("RequestMarketplacePackageCommand", command);
        // Sending the identical package request a second time is refused.
        Assert.Equal("Alreday Requested!", (string)body["Errors"]["Errors"][0]["ErrorMessage"]);
    }

    [Fact]
    public async Task MarketplaceAutoRenewal_switches_renewal_on_and_refuses_an_unknown_plan()
    {
        var planId = Id();
        // The plan is seeded with recurring false so that the switch to true below is visible.
        await SeedPlan(planId, Id(), DateTime.UtcNow.AddDays(30), recurring: false);
        await Coll("ArcCompanys").InsertOneAsync(new BsonDocument { { "_id", Org }, { "Name", "Org" } });

        // IsAutoRenwalActive true is expected to set IsRecurringAllowed on the stored plan.
        var (_, body) = await Send("MarketplaceAutoRenewalCommand", new { ItemId = planId, IsAutoRenwalActive = true });
        Assert.Equal(200, (int)body["HttpStatusCode"]);
        Assert.True((await Coll("MarketplaceConsumptionDetails").Find(new BsonDocument("_id", planId)).SingleAsync())["IsRecurringAllowed"].AsBoolean);

        (_, body) = await Send("MarketplaceAutoRenewalCommand", new { ItemId = Id(), IsAutoRenwalActive = true });
        // An ItemId that matches no plan gives the generic not-performed error.
        Assert.Equal("Action has not been performed!", (string)body["Errors"]["Errors"][0]["ErrorMessage"]);
    }
}
