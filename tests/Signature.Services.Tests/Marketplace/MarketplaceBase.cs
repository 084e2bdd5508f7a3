/*
 * Extends JobTestBase with id generation, a scheduled-job sender and seeding helpers for the
 * marketplace tests. Every helper writes into the tenant's collections through Coll. The seeded
 * records point at each other by id: a package names its config, and a plan names its config and
 * package. RunJob serializes ProcessName and ProcessPayload into the Payload string of a
 * ScheduledEventCommand, so a payload that is already serialized is nested as a string inside it.
 */
using MongoDB.Bson;
using Newtonsoft.Json.Linq;

namespace Signature.Services.Tests.Marketplace;

/// <summary>A fresh tenant, organization and user per test class; seeding helpers for marketplace data.</summary>
public abstract class MarketplaceBase : JobTestBase
{
    protected MarketplaceBase(ServiceFixture service) : base(service) { }

    /// <summary>
    /// A random GUID string, so records seeded by different tests never share ids.
    /// </summary>
    protected static string Id() => Guid.NewGuid().ToString();

    /// <summary>Runs a scheduled job the way the scheduler delivers it.</summary>
    protected Task<(int Status, JToken Body)> RunJob(string processName, string processPayload = null) =>
        Send("ScheduledEventCommand", new { Payload = Newtonsoft.Json.JsonConvert.SerializeObject(new { ProcessName = processName, ProcessPayload = processPayload }) });

    /// <summary>
    /// A config whose default LicenseFeatureId is the same "feature-x" that SeedPackage and
    /// SeedPlan use.
    /// </summary>
    protected Task SeedConfig(string configId, string licenseFeatureId = "feature-x") =>
        Coll("MarketplaceConfigurations").InsertOneAsync(new BsonDocument
        {
            { "_id", configId }, { "AppName", "App " + configId }, { "LicenseAppName", "app-x" }, { "LicenseFeatureId", licenseFeatureId }
        });

    /// <summary>
    /// A package with one Monthly consumption entry of 30 days, quantity 5 and price 10.0; a test
    /// can point a plan at that entry through consumptionId.
    /// </summary>
    protected Task SeedPackage(string packageId, string configId, string consumptionId, string name = "Unit", bool isFree = false) =>
        Coll("MarketplacePackageDetails").InsertOneAsync(new BsonDocument
        {
            { "_id", packageId }, { "MarketplaceConfigurationId", configId }, { "Name", name }, { "FeatureId", "feature-x" },
            { "MainFeatureId", "main-x" }, { "IsFree", isFree },
            { "ConsumptionDetails", new BsonArray { new BsonDocument
                {
                    { "ItemId", consumptionId }, { "ConsumptionDetailsKey", "Monthly" }, { "TimeInDays", 30 }, { "Quantity", 5 },
                    { "Price", 10.0 }, { "TaxInPercentage", 7.7 }, { "FeatureDetails", new BsonArray() }
                } } }
        });

    /// <summary>An active plan of this organization expiring at the given time.</summary>
    protected Task SeedPlan(string planId, string configId, DateTime expiredOn, bool recurring, string packageId = "p") =>
        Coll("MarketplaceConsumptionDetails").InsertOneAsync(new BsonDocument
        {
            { "_id", planId }, { "OrganizationId", Org }, { "MarketplaceConfigurationId", configId }, { "MarketplacePackageId", packageId },
            { "IsActive", true }, { "IsRecurringAllowed", recurring }, { "ExpiredOn", expiredOn }, { "Quantity", 5 },
            { "CreatedBy", UserId }, { "PackageTenor", "Monthly" }, { "ArcIdentifier", "feature-x" }
        });
}
