/*
 * Tests saving, reading and deleting marketplace configurations and package details through the
 * service commands. A save with an existing ItemId overwrites the stored document. Deleting a
 * config also removes the packages that name it. Saving a package with a changed price turns off
 * recurring payment on plans that use that consumption entry. Refusals come back in Errors, with
 * IsValid false and per-property messages.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Marketplace;

[Collection("service")]
public class PackageAndConfigTests : MarketplaceBase
{
    public PackageAndConfigTests(ServiceFixture service) : base(service) { }

    /// <summary>
    /// Fills every field a valid save needs; the refusal test sends only an ItemId and an empty
    /// AppName.
    /// </summary>
    private object Config(string id) => new
    {
        ItemId = id, AppName = "Signature", FeaturedImageLink = "img", Icon = "icon", Description = "d", About = "a",
        FeatureDetailsKey = "fk", ConsumptionDetailsKey = "ck", LicenseAppName = "app-x", LicenseFeatureId = "feature-x"
    };

    [Fact]
    public async Task SaveMarketplaceConfig_inserts_then_overwrites_and_DeleteMarketplaceConfig_removes_it_with_its_packages()
    {
        var configId = Id();
        // The first save with this id inserts the config.
        Assert.True((bool)(await Send("SaveMarketplaceConfigCommand", Config(configId))).Body["Errors"]["IsValid"]);
        // The same ItemId with a new AppName overwrites the stored config.
        var (_, body) = await Send("SaveMarketplaceConfigCommand", new { ItemId = configId, AppName = "Renamed", FeaturedImageLink = "img", Icon = "icon", Description = "d", About = "a", FeatureDetailsKey = "fk", ConsumptionDetailsKey = "ck", LicenseAppName = "app-x", LicenseFeatureId = "feature-x" });
        Assert.True((bool)body["Errors"]["IsValid"]);
        var stored = await Coll("MarketplaceConfigurations").Find(new BsonDocument("_id", configId)).SingleAsync();
        Assert.Equal("Renamed", stored["AppName"].AsString);
        // CreatedBy holds the caller's UserId after the overwrite.
        Assert.Equal(UserId, stored["CreatedBy"].AsString);
        // A package on this config, used to show that the delete removes it too.
        await SeedPackage(Id(), configId, Id());

        (_, body) = await Send("DeleteMarketplaceConfigCommand", new { ConfigId = configId });

        Assert.True((bool)body["Errors"]["IsValid"]);
        Assert.Equal(0, await Coll("MarketplaceConfigurations").CountDocumentsAsync(new BsonDocument("_id", configId)));
        Assert.Equal(0, await Coll("MarketplacePackageDetails").CountDocumentsAsync(new BsonDocument("MarketplaceConfigurationId", configId)));
    }

    [Fact]
    public async Task SaveMarketplaceConfig_without_required_fields_and_Delete_of_an_unknown_config_are_refused()
    {
        var (_, body) = await Send("SaveMarketplaceConfigCommand", new { ItemId = Id(), AppName = "" });
        Assert.False((bool)body["Errors"]["IsValid"]);
        // The empty AppName is reported under its own property name.
        Assert.Contains(body["Errors"]["Errors"], e => (string)e["PropertyName"] == "AppName");

        (_, body) = await Send("DeleteMarketplaceConfigCommand", new { ConfigId = Id() });
        Assert.Contains(body["Errors"]["Errors"], e => (string)e["ErrorMessage"] == "Config id is not found");
    }

    [Fact]
    public async Task SaveMarketplacePackageDetail_is_read_back_by_GetMarketplacePackageDetails()
    {
        var configId = Id();
        var packageId = Id();
        await SeedConfig(configId);
        // A consumption entry with price 12.5 and a description key; both are expected back
        // unchanged.
        var consumption = new { ItemId = Id(), ConsumptionDetailsKey = "Monthly", TimeInDays = 30, TimeInDaysKey = "30 days", Quantity = 5, QuantityDescriptionKey = "5 users", Price = 12.5, TaxInPercentage = 7.7 };
        var (_, body) = await Send("SaveMarketplacePackageDetailCommand", new
        {
            ItemId = packageId, MarketplaceConfigurationId = configId, Name = "Gold", Region = "EU", AppName = "Signature",
            FeatureId = "feature-x", MainFeatureId = "main-" + packageId, ConsumptionDetails = new[] { consumption }
        });
        Assert.True((bool)body["Errors"]["IsValid"]);

        (_, body) = await Send("GetMarketplacePackageDetailsCommand", new { MainFeatureId = "main-" + packageId, Name = "Gold" });

        // The lookup by MainFeatureId and Name finds the one package saved above; the
        // MainFeatureId contains the package id, so no other package can match.
        Assert.Equal(200, (int)body["HttpStatusCode"]);
        var package = Assert.Single(body["Data"]);
        Assert.Equal("EU", (string)package["Region"]);
        Assert.Equal("feature-x", (string)package["FeatureId"]);
        Assert.Equal(12.5, (double)package["ConsumptionDetails"][0]["Price"]);
        Assert.Equal("5 users", (string)package["ConsumptionDetails"][0]["QuantityDescriptionKey"]);
    }

    [Fact]
    public async Task SaveMarketplacePackageDetail_for_an_unknown_config_and_Get_without_name_are_refused()
    {
        // The config id is random and never seeded.
        var (_, body) = await Send("SaveMarketplacePackageDetailCommand", new { ItemId = Id(), MarketplaceConfigurationId = Id(), Name = "Gold" });
        Assert.Contains(body["Errors"]["Errors"], e => (string)e["ErrorMessage"] == "MarketplaceConfigurationId not exist");
        // The refused save writes no package at all in this tenant.
        Assert.Equal(0, await Coll("MarketplacePackageDetails").CountDocumentsAsync(FilterDefinition<BsonDocument>.Empty));

        (_, body) = await Send("GetMarketplacePackageDetailsCommand", new { MainFeatureId = "main-x" });
        // Without a Name the lookup answers 400 in the body's HttpStatusCode.
        Assert.Equal(400, (int)body["HttpStatusCode"]);
    }

    [Fact]
    public async Task SaveMarketplacePackageDetail_update_with_a_new_price_stops_recurring_payment_of_the_plans_on_it()
    {
        var configId = Id();
        var packageId = Id();
        var consumptionId = Id();
        var planId = Id();
        await SeedConfig(configId);
        await SeedPackage(packageId, configId, consumptionId);
        // A recurring plan on this package that expires in five days.
        await SeedPlan(planId, configId, DateTime.UtcNow.AddDays(5), recurring: true, packageId);
        // Links the plan to the package's consumption entry, which is the entry whose price the
        // save below changes.
        await Coll("MarketplaceConsumptionDetails").UpdateOneAsync(new BsonDocument("_id", planId), new BsonDocument("$set", new BsonDocument("MarketplacePackageConsumptionId", consumptionId)));

        // Saves the same package and consumption entry again with price 20.0 instead of the seeded
        // 10.0.
        var (_, body) = await Send("SaveMarketplacePackageDetailCommand", new
        {
            ItemId = packageId, MarketplaceConfigurationId = configId, Name = "Unit",
            ConsumptionDetails = new[] { new { ItemId = consumptionId, ConsumptionDetailsKey = "Monthly", TimeInDays = 30, TimeInDaysKey = "30 days", Quantity = 5, Price = 20.0, TaxInPercentage = 7.7 } }
        });

        Assert.True((bool)body["Errors"]["IsValid"]);
        // The price change turned off recurring payment on the linked plan.
        Assert.False((await Coll("MarketplaceConsumptionDetails").Find(new BsonDocument("_id", planId)).SingleAsync())["IsRecurringAllowed"].AsBoolean);
        // The new price is stored on the package's consumption entry.
        Assert.Equal(20.0, (await Coll("MarketplacePackageDetails").Find(new BsonDocument("_id", packageId)).SingleAsync())["ConsumptionDetails"][0]["Price"].AsDouble);
    }

    [Fact]
    public async Task DeleteMarketplacePackageDetail_removes_the_package_and_refuses_an_unknown_one()
    {
        var packageId = Id();
        // The config id is random and never seeded; the package delete still succeeds.
        await SeedPackage(packageId, Id(), Id());

        var (_, body) = await Send("DeleteMarketplacePackageDetailCommand", new { PackageId = packageId });
        Assert.True((bool)body["Errors"]["IsValid"]);
        Assert.Equal(0, await Coll("MarketplacePackageDetails").CountDocumentsAsync(new BsonDocument("_id", packageId)));

        (_, body) = await Send("DeleteMarketplacePackageDetailCommand", new { PackageId = packageId });
        // A second delete of the removed package is refused.
        Assert.Contains(body["Errors"]["Errors"], e => (string)e["ErrorMessage"] == "Package id is not found");
    }
}
