/*
 * Covers the marketplace discount flows: checking which discounts a caller may get, claiming one,
 * sending the discount mail and its scheduled repeat, and the free-app event. Seed builds the
 * shared state in the class's tenant: the caller's person and an enabled first-try discount valid
 * from a day ago to a day ahead. Optionally it adds a free_signature document that the person
 * signed. The tests show that this signed document is what makes the discount offered. A claim is
 * recorded in MarketplaceAvailedDiscounts, and the mail flow is recorded in DiscountJourneyDatas.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Marketplace;

[Collection("service")]
public class DiscountTests : MarketplaceBase
{
    public DiscountTests(ServiceFixture service) : base(service) { }

    /// <summary>
    /// Id of the caller's person; Seed stores it with CreatedBy set to the caller's UserId.
    /// </summary>
    private readonly string _personId = Id();

    /// <summary>The caller's person, a first-try discount of the organization and, when signed, a free signature document.</summary>
    private async Task<string> Seed(bool signedFreeDocument = true)
    {
        var discountId = Id();
        await Coll("Persons").InsertOneAsync(new BsonDocument { { "_id", _personId }, { "CreatedBy", UserId }, { "Email", "u@127.0.0.1" }, { "Language", "en-US" } });
        // RemindAtDays holds a single 3, which the mail test sees again as the journey's next
        // state, 3_DAY_REMINDER.
        await Coll("MarketplaceDiscounts").InsertOneAsync(new BsonDocument
        {
            { "_id", discountId }, { "Identifier", "FREE_APP_FIRST_TRY_DISCOUNT" }, { "Enabled", true }, { "OrganizationId", Org },
            { "DiscountPercentage", 20.0 }, { "RemindAtDays", new BsonArray { 3 } },
            { "ValidFrom", DateTime.UtcNow.AddDays(-1) }, { "ValidUntil", DateTime.UtcNow.AddDays(1) }
        });
        // The person appears as a signatory of the tagged document; without this document
        // CheckDiscounts returns an empty list, as the second test asserts.
        if (signedFreeDocument)
            await Coll("Documents").InsertOneAsync(new BsonDocument
            {
                { "_id", Id() }, { "Tags", new BsonArray { "free_signature" } },
                { "Signatories", new BsonArray { new BsonDocument("Person", new BsonDocument("_id", _personId)) } }
            });
        return discountId;
    }

    [Fact]
    public async Task CheckDiscounts_offers_the_first_try_discount_to_a_free_signature_signer()
    {
        var discountId = await Seed();

        var (_, body) = await Send("CheckDiscountsCommand", new { Sources = new[] { "FREE_APP_FIRST_TRY_DISCOUNT" } });

        var discount = Assert.Single(body["Discounts"]);
        Assert.Equal(discountId, (string)discount["DiscountId"]);
        Assert.Equal(20.0, (double)discount["DiscountPercentage"]);
        // The seeded discount has a percentage and no amount, so DiscountAmount comes back as JSON
        // null.
        Assert.Equal(Newtonsoft.Json.Linq.JTokenType.Null, discount["DiscountAmount"].Type);
    }

    [Fact]
    public async Task CheckDiscounts_refuses_an_unknown_source_and_offers_nothing_to_who_never_signed_free()
    {
        var (_, body) = await Send("CheckDiscountsCommand", new { Sources = new[] { "NO_SUCH_SOURCE" } });
        // The unknown source fails validation before anything is seeded.
        Assert.False((bool)body["Errors"]["IsValid"]);

        await Seed(signedFreeDocument: false);
        (_, body) = await Send("CheckDiscountsCommand", new { Sources = new[] { "FREE_APP_FIRST_TRY_DISCOUNT" } });
        Assert.Empty(body["Discounts"]);
    }

    [Fact]
    public async Task AvailDiscount_records_the_person_once_and_refuses_a_second_claim()
    {
        var discountId = await Seed();

        var (_, body) = await Send("AvailDiscountCommand", new { DiscountId = discountId });
        Assert.True((bool)body["Allowed"]);
        var availed = await Coll("MarketplaceAvailedDiscounts").Find(new BsonDocument("DiscountId", discountId)).SingleAsync();
        // PersonIds holds exactly the caller's person after the first claim.
        Assert.Equal(new BsonArray { _personId }, availed["PersonIds"]);

        (_, body) = await Send("AvailDiscountCommand", new { DiscountId = discountId });
        // The same person's second claim is refused with a validation error message.
        Assert.Equal("This discount is not applicable for you.", (string)body["Errors"]["Errors"][0]["ErrorMessage"]);
    }

    /// <summary>
    /// Command body shared by the send-mail command and the recurring job. InitialPromotion is
    /// true, and the text contexts fill the template.
    /// </summary>
    private object EmailCommand(string discountId) => new
    {
        DiscountId = discountId, UserId, EmailTemplate = "Esignature-Discount", InitialPromotion = true,
        BodyDataContext = new Dictionary<string, string> { { "userName", "U" } }, SubjectDataContext = new Dictionary<string, string> { { "discountText", "20%" } }
    };

    [Fact]
    public async Task SendDiscountEmail_sends_the_initial_mail_and_moves_the_journey_to_the_first_reminder()
    {
        var discountId = await Seed();

        var (_, body) = await Send("SendDiscountEmailCommand", EmailCommand(discountId));

        Assert.True((bool)body["DiscountAvailable"]);
        Assert.True((bool)body["EmailSent"]);
        var journey = await Coll("DiscountJourneyDatas").Find(new BsonDocument("DiscountId", discountId)).SingleAsync();
        // After the initial mail, the journey points at the reminder built from RemindAtDays [3],
        // and its first activation is marked Sent.
        Assert.Equal("3_DAY_REMINDER", journey["CurrentState"].AsString);
        Assert.True(journey["StateActivationTimes"][0]["Sent"].AsBoolean);

        (_, body) = await Send("SendDiscountEmailCommand", EmailCommand(discountId));
        // A second initial send for the same discount fails validation.
        Assert.False((bool)body["Errors"]["IsValid"]);
    }

    [Fact]
    public async Task SendRecurringDiscountEmail_job_refuses_a_discount_already_availed()
    {
        var discountId = await Seed();
        // Records the caller's person as having already availed the discount.
        await Coll("MarketplaceAvailedDiscounts").InsertOneAsync(new BsonDocument { { "_id", Id() }, { "DiscountId", discountId }, { "PersonIds", new BsonArray { _personId } } });

        // The job's payload is the same command, serialized to a JSON string the way RunJob
        // expects.
        var (status, _) = await RunJob("SendRecurringDiscountEmail", Newtonsoft.Json.JsonConvert.SerializeObject(EmailCommand(discountId)));

        Assert.Equal(200, status);
        // The job still answers 200, but it creates no journey for a discount that was already
        // availed.
        Assert.Equal(0, await Coll("DiscountJourneyDatas").CountDocumentsAsync(new BsonDocument("DiscountId", discountId)));
    }

    [Fact]
    public async Task FreeAppEvent_of_an_allowed_tenant_sends_the_first_try_discount_mail_and_starts_the_journey()
    {
        // A fixed tenant id that also serves as a database name; the event for it returns true,
        // while the same event for this test's own Tenant returns false.
        const string allowedTenant = "874a6a2b-f0f5-43eb-a458-47c2c1a21231";
        // Seeds the person and discount into that tenant's database by name.
        var db = new MongoClient($"mongodb://127.0.0.1:{Service.Mongo.Port}").GetDatabase(allowedTenant);
        var discountId = Id();
        await db.GetCollection<BsonDocument>("Persons").InsertOneAsync(new BsonDocument { { "_id", _personId }, { "CreatedBy", UserId }, { "Email", "u@127.0.0.1" } });
        await db.GetCollection<BsonDocument>("MarketplaceDiscounts").InsertOneAsync(new BsonDocument
        {
            { "_id", discountId }, { "Identifier", "FREE_APP_FIRST_TRY_DISCOUNT" }, { "Enabled", true }, { "OrganizationId", Org },
            { "DiscountPercentage", 20.0 }, { "RemindAtDays", new BsonArray { 3 } }, { "ValidFrom", DateTime.UtcNow.AddDays(-1) }, { "ValidUntil", DateTime.UtcNow.AddDays(1) }
        });
        // Both events are sent with this context; only the TenantId in the event payload differs
        // between the two sends.
        var context = new { TenantId = allowedTenant, UserId, OrganizationId = Org, DisplayName = "U Ser", Roles = new[] { "admin" } };

        var (_, body) = await Service.Send("events", "FreeAppEvent", new { TenantId = Tenant, UserId, OrganizationId = Org }, context);
        Assert.False((bool)body);

        (_, body) = await Service.Send("events", "FreeAppEvent", new { TenantId = allowedTenant, UserId, OrganizationId = Org }, context);
        Assert.True((bool)body);
        // The journey starts at the same 3_DAY_REMINDER state as in the SendDiscountEmail test.
        var journey = await db.GetCollection<BsonDocument>("DiscountJourneyDatas").Find(new BsonDocument("DiscountId", discountId)).SingleAsync();
        Assert.Equal("3_DAY_REMINDER", journey["CurrentState"].AsString);
    }
}
