/*
 * Runs the scheduled marketplace and campaign jobs through RunJob, and some of them also through
 * their direct commands. It checks the stored documents and the fixture's logs of the service and
 * of the platform services it calls. Plans are seeded by SeedPlan into
 * MarketplaceConsumptionDetails and read back by Plan. Every test seeds fresh random ids, so the
 * documents it asserts on are the ones it created.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Marketplace;

/// <summary>The scheduled jobs, run as the scheduler delivers them: ScheduledEventCommand with a process name.</summary>
[Collection("service")]
public class JobTests : MarketplaceBase
{
    public JobTests(ServiceFixture service) : base(service) { }

    /// <summary>
    /// Reads a plan back by id; SingleAsync fails the test if the plan is missing.
    /// </summary>
    private async Task<BsonDocument> Plan(string planId) =>
        await Coll("MarketplaceConsumptionDetails").Find(new BsonDocument("_id", planId)).SingleAsync();

    [Fact]
    public async Task CheckMarketplacePlanValidity_finds_no_licence_to_take_back_and_disables_the_expired_plan()
    {
        var (expired, running, configId) = (Id(), Id(), Id());
        await SeedConfig(configId);
        // One plan expired a day ago and one runs for ten more days; the command must disable only
        // the first.
        await SeedPlan(expired, configId, DateTime.UtcNow.AddDays(-1), recurring: false);
        await SeedPlan(running, configId, DateTime.UtcNow.AddDays(10), recurring: false);

        var (_, body) = await Send("CheckMarketplacePlanValidityCommand", new { });

        // HttpStatusCode is a field of the response body, not the transport status.
        Assert.Equal(200, (int)body["HttpStatusCode"]);
        var plan = Assert.Single(body["Data"]);
        Assert.Equal(expired, (string)plan["ItemId"]);
        Assert.False((await Plan(expired))["IsActive"].AsBoolean);
        Assert.True((await Plan(running))["IsActive"].AsBoolean);
        // No feature licensing documents exist before or after the run, so there is no licence to
        // take back.
        Assert.Equal(0, await Coll("ArcFeatureLicensings").CountDocumentsAsync(FilterDefinition<BsonDocument>.Empty));
    }

    [Fact]
    public async Task CheckMarketPlacePlanValidity_job_disables_the_expired_plan()
    {
        var planId = Id();
        // The config id is random and never seeded, yet the job still disables the expired plan.
        await SeedPlan(planId, Id(), DateTime.UtcNow.AddDays(-1), recurring: false);

        var (status, _) = await RunJob("CheckMarketPlacePlanValidity");

        Assert.Equal(200, status);
        Assert.False((await Plan(planId))["IsActive"].AsBoolean);
    }

    [Fact]
    public async Task RenewMarketplacePlan_job_asks_for_the_recurring_payment_which_is_refused_so_the_plan_is_not_extended()
    {
        var (planId, expiredOn) = (Id(), DateTime.UtcNow.AddDays(-1));
        await SeedPlan(planId, Id(), expiredOn, recurring: true);
        // Gives the plan a payment detail id derived from its id, so that the payment call can be
        // picked out of the platform log.
        await Coll("MarketplaceConsumptionDetails").UpdateOneAsync(new BsonDocument("_id", planId), new BsonDocument("$set", new BsonDocument("PaymentDetailId", planId + "-card")));

        var (status, _) = await RunJob("RenewMarketplacePlan");

        Assert.Equal(200, status);
        // The renewal asked the platform for a recurring payment with this plan's payment detail.
        Assert.Contains(Service.PlatformServicesLog.Split('\n'), l => l.Contains("/PaymentCommand/AuthorizeRecurringPayment") && l.Contains(planId + "-card"));
        // Compared at whole seconds in UTC, because MongoDB keeps dates to the millisecond and
        // returns them as UTC; an unchanged ExpiredOn means the plan was not extended.
        Assert.Equal(expiredOn.ToString("s"), (await Plan(planId))["ExpiredOn"].ToUniversalTime().ToString("s"));
    }

    [Fact]
    public async Task AutoRenewalReminder_reminds_the_creator_of_each_plan_renewing_within_a_week()
    {
        var (soon, later) = (Id(), Id());
        // This plan renews in three days, inside the week; the other renews in thirty days,
        // outside it.
        await SeedPlan(soon, Id(), DateTime.UtcNow.AddDays(3), recurring: true);
        await SeedPlan(later, Id(), DateTime.UtcNow.AddDays(30), recurring: true);
        // Seeds the person created by UserId, who also created the plans, and the organization of
        // the plans.
        await Coll("Persons").InsertOneAsync(new BsonDocument { { "_id", Id() }, { "CreatedBy", UserId }, { "Email", "creator@127.0.0.1" }, { "FirstName", "Cre" }, { "LastName", "Ator" } });
        await Coll("ArcCompanys").InsertOneAsync(new BsonDocument { { "_id", Org }, { "Name", "Org" } });

        var (_, body) = await Send("AutoRenewalReminderCommand", new { });
        // Data lists only the plan that renews in three days.
        Assert.Equal(new[] { soon }, body["Data"].Select(x => (string)x));

        // For the job form of the reminder, only status 200 is checked.
        var (status, _) = await RunJob("AutoRenewalReminder");
        Assert.Equal(200, status);
    }

    [Fact]
    public async Task PaymentExpirationForExternalSignup_job_expires_an_unpaid_signup_older_than_a_day()
    {
        var (old, fresh) = (Id(), Id());
        // Uses local DateTime.Now: one signup is two days old and one is created now, which puts
        // them on either side of the one-day limit.
        foreach (var (id, created) in new[] { (old, DateTime.Now.AddDays(-2)), (fresh, DateTime.Now) })
            await Coll("SignupToDalsalixAppFromExteranlSources").InsertOneAsync(new BsonDocument
            {
                { "_id", id }, { "CreateDate", created }, { "IsDeclainedByExpiration", false }, { "IsDeclainedByUser", false }, { "IsPaymentCompleted", false }
            });

        var (status, _) = await RunJob("PaymentExpirationForExternalSignupIdentifier");

        Assert.Equal(200, status);
        var signups = Coll("SignupToDalsalixAppFromExteranlSources");
        // Only the two-day-old signup is declined by expiration.
        Assert.True((await signups.Find(new BsonDocument("_id", old)).SingleAsync())["IsDeclainedByExpiration"].AsBoolean);
        Assert.False((await signups.Find(new BsonDocument("_id", fresh)).SingleAsync())["IsDeclainedByExpiration"].AsBoolean);
    }

    [Fact]
    public async Task MarketplaceMakePaymentPackageIds_marks_the_signup_that_chose_a_paid_package_as_paid()
    {
        var (signupId, packageId) = (Id(), Id());
        // The signup's chosen package id sits in Command.PackageDetails[].ItemId, and the command
        // matches it against the PackageIds it receives.
        await Coll("SignupToDalsalixAppFromExteranlSources").InsertOneAsync(new BsonDocument
        {
            { "_id", signupId }, { "IsPaymentCompleted", false },
            { "Command", new BsonDocument("PackageDetails", new BsonArray { new BsonDocument("ItemId", packageId) }) }
        });

        // Sent as a direct command rather than a scheduled job; the body is a bare boolean.
        var (_, body) = await Send("MarketplaceMakePaymentPackageIds", new { PackageIds = new[] { packageId } });

        Assert.True((bool)body);
        Assert.True((await Coll("SignupToDalsalixAppFromExteranlSources").Find(new BsonDocument("_id", signupId)).SingleAsync())["IsPaymentCompleted"].AsBoolean);
    }

    [Fact]
    public async Task TaskReminder_job_runs_through_a_task_due_within_a_day()
    {
        // A task assigned to and created by the caller, due in two hours of local time.
        await Coll("ArcTasks").InsertOneAsync(new BsonDocument
        {
            { "_id", Id() }, { "Title", "Sign it" }, { "Assignees", new BsonArray { UserId } }, { "CreatedBy", UserId }, { "OrganizationId", Org }, { "EndDate", DateTime.Now.AddHours(2) }
        });
        await Coll("Persons").InsertOneAsync(new BsonDocument { { "_id", Id() }, { "CreatedBy", UserId }, { "Email", "a@127.0.0.1" }, { "FirstName", "A" } });

        var (status, _) = await RunJob("TaskReminder");

        // Only the job's status is asserted; no stored effect is checked.
        Assert.Equal(200, status);
    }

    /// <summary>
    /// A scheduled A/B test with an "Open" winning metric of value 3; it pairs the given A campaign
    /// with a random B campaign that is never seeded.
    /// </summary>
    private Task SeedABTest(string abTestId, string aCampaignId) => Coll("ABTestCampaigns").InsertOneAsync(new BsonDocument
    {
        { "_id", abTestId }, { "OrganizationId", Org }, { "Status", "Scheduled" }, { "WinningMetric", new BsonDocument { { "Type", "Open" }, { "Value", 3 } } },
        { "CampaignIds", new BsonDocument { { "ACampaignId", aCampaignId }, { "BCampaignId", Id() } } }
    });

    [Fact]
    public async Task SendScheduledABTestCampaign_job_publishes_the_ab_test()
    {
        var abTestId = Id();
        await SeedABTest(abTestId, Id());

        // The job payload names the A/B test and its organization.
        await RunJob("SendScheduledABTestCampaign", Newtonsoft.Json.JsonConvert.SerializeObject(new { ABTestCampaignId = abTestId, OrganizationId = Org }));

        // The status moves from Scheduled to Published.
        Assert.Equal("Published", (await Coll("ABTestCampaigns").Find(new BsonDocument("_id", abTestId)).SingleAsync())["Status"].AsString);
    }

    [Fact]
    public async Task SendWinningABTestCampaign_job_copies_the_winning_campaign_and_records_it()
    {
        var (abTestId, aCampaignId) = (Id(), Id());
        await SeedABTest(abTestId, aCampaignId);
        // Only the A campaign exists, and its media details are empty.
        await Coll("ArcCampaigns").InsertOneAsync(new BsonDocument { { "_id", aCampaignId }, { "OrganizationId", Org }, { "Name", "A" }, { "CampaignMediaDetails", new BsonArray() } });

        await RunJob("SendWinningABTestCampaign", Newtonsoft.Json.JsonConvert.SerializeObject(new { ABTestCampaignId = abTestId, OrganizationId = Org }));

        var winner = (await Coll("ABTestCampaigns").Find(new BsonDocument("_id", abTestId)).SingleAsync())["CampaignIds"]["WinningCampaignId"];
        // The recorded winner differs from the A campaign's id, and the platform log shows a
        // MakeCampaign call.
        Assert.NotEqual(aCampaignId, winner.AsString);
        Assert.Contains("/Campaign/Campaign/MakeCampaign", Service.PlatformServicesLog);
    }
}
