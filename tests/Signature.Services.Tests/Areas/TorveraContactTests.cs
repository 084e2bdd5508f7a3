/*
 * Covers the contact-intake commands that create or update leads in TorveraLeads: the plain
 * contact, the event contact with several participants, the factory store contact with an order
 * and items, and the tablet connection. Leads are located by an entry in Emails.Email through
 * ByEmail, and errors are read from the nested Errors.Errors list through Errors. Contact and
 * Participant build command bodies with overridable parts.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Signature.Services.Tests.Areas;

[Collection("service")]
public class TorveraContactTests
{
    private readonly ServiceFixture _fx;
    public TorveraContactTests(ServiceFixture fx) => _fx = fx;

    /// <summary>
    /// Flattens every ErrorMessage into a string array, so an empty array means the command passed
    /// validation.
    /// </summary>
    private static string[] Errors(JToken body) => body["Errors"]["Errors"].Select(x => (string)x["ErrorMessage"]).ToArray();

    /// <summary>
    /// Returns null when no lead lists that address in Emails.
    /// </summary>
    private static BsonDocument ByEmail(AreaContext ctx, string collection, string email) =>
        ctx.C(collection).Find(new BsonDocument("Emails.Email", email)).FirstOrDefault();

    /// <summary>
    /// DateOfBirth is day/month/year, so "25/12/1990" is expected to give MonthOfBirth "Dec".
    /// ShippingCountry is lowercase while the seeded CountryInfos name is capitalized, yet the
    /// address is expected to resolve to the code CH.
    /// </summary>
    private static object Contact(string email, string shop = "Zurich", bool optIn = false) => new
    {
        Salutation = "Mr", FirstName = "Max", LastName = "Muster", Email = email, Phone = "+41 1", Shop = shop, JoinedFrom = "web",
        IsDoubleOptIn = optIn, DateOfBirth = "25/12/1990", Nationality = "Switzerland",
        ShippingStreet = "Bahnhofstr. 1", ShippingState = "ZH", ShippingPostalCode = "8001", ShippingCountry = "switzerland",
    };

    [Fact]
    public async Task AddTorveraContact_refuses_an_empty_shop()
    {
        var (status, body) = await _fx.Send("commands", "AddTorveraContactCommand", Contact("a@example.com", shop: ""), new AreaContext(_fx).Security);
        Assert.Equal(200, status);
        Assert.Contains("'Shop' must not be empty.", Errors(body));
    }

    [Fact]
    public async Task AddTorveraContact_creates_a_lead()
    {
        var ctx = new AreaContext(_fx);
        ctx.Seed("CountryInfos", new { _id = "ch", Name = "Switzerland", Code = "CH" });

        var (status, body) = await _fx.Send("commands", "AddTorveraContactCommand", Contact(" Max@Example.com "), ctx.Security);

        Assert.Equal(200, status);
        Assert.Empty(Errors(body));
        var lead = ByEmail(ctx, "TorveraLeads", "max@example.com");
        Assert.Equal("max@example.com", lead["Email"].AsString);
        Assert.Equal(ctx.OrgId, lead["OrganizationId"].AsString);
        Assert.Equal("CH", lead["Addresses"][0]["Country"]["ShortCode"].AsString);
        Assert.Equal("Dec", lead["MonthOfBirth"].AsString);
    }

    [Fact]
    public async Task AddTorveraContact_updates_an_existing_lead_and_restores_an_unsubscribed_one()
    {
        var ctx = new AreaContext(_fx);
        // l1 is a live lead, and l2 sits only in the unsubscribed/deleted collection.
        ctx.Seed("TorveraLeads", new { _id = "l1", FirstName = "Old", Email = "old@example.com", Emails = new[] { new { Email = "old@example.com" } } });
        ctx.Seed("TorveraUnsubscribedDeletedLeads", new { _id = "l2", FirstName = "Gone", Email = "gone@example.com", Emails = new[] { new { Email = "gone@example.com" } } });

        await _fx.Send("commands", "AddTorveraContactCommand", Contact("old@example.com"), ctx.Security);
        await _fx.Send("commands", "AddTorveraContactCommand", Contact("gone@example.com", optIn: true), ctx.Security);

        // l1 is updated in place (FirstName Old becomes Max), and the count of 1 shows that no
        // duplicate lead was added.
        Assert.Equal("Max", ctx.Find("TorveraLeads", "l1")["FirstName"].AsString);
        Assert.Equal(1, ctx.C("TorveraLeads").CountDocuments(new BsonDocument("Emails.Email", "old@example.com")));
        // l2 comes back into TorveraLeads under the same id, takes IsDoubleOptIn from the command
        // and is removed from the unsubscribed collection.
        Assert.True(ctx.Find("TorveraLeads", "l2")["IsDoubleOptIn"].AsBoolean);
        Assert.Null(ctx.Find("TorveraUnsubscribedDeletedLeads", "l2"));
    }

    /// <summary>
    /// Optional address and birth fields are empty strings, so only the basic contact data and the
    /// event drive the lead.
    /// </summary>
    private static object Participant(string email, string phone = "1") => new
    {
        Salutation = "Ms", FirstName = "Ann", LastName = "Lee", Email = email, Phone = phone, DateOfBirth = "", BillingAddressLine = "",
        BillingStreet = "", BillingCity = "", BillingState = "", BillingPostalCode = "", BillingCountry = "", Tags = new string[0], Shop = "Bern", JoinedFrom = "event",
    };

    [Fact]
    public async Task AddHouseOfTorveraContact_creates_a_lead_per_participant_with_the_event()
    {
        var ctx = new AreaContext(_fx);
        var ev = new { Name = "Tasting", IsPublicEvent = true, Location = "Bern", OrderId = "o1", TotalAttendees = 2, DateOfBooking = "2024-05-01", TimeOfBooking = "10:00" };

        // Sent before any seeding: an empty participant list must fail validation.
        var (_, bad) = await _fx.Send("commands", "AddHouseOfTorveraContactCommand", new { Event = ev, Participants = new object[0] }, ctx.Security);
        // The first participant below matches this unsubscribed lead, yet the whole batch is still
        // expected to pass without errors.
        ctx.Seed("TorveraUnsubscribedDeletedLeads", new { _id = "l0", FirstName = "Gone", Email = "gone@example.com", Emails = new[] { new { Email = "gone@example.com" } } });
        var (status, body) = await _fx.Send("commands", "AddHouseOfTorveraContactCommand", new { Event = ev, Participants = new[] { Participant("gone@example.com", "9"), Participant("ann@example.com"), Participant("bob@example.com") } }, ctx.Security);

        Assert.Contains("'Participants' must not be empty.", Errors(bad));
        Assert.Equal(200, status);
        Assert.Empty(Errors(body));
        var lead = ByEmail(ctx, "TorveraLeads", "ann@example.com");
        // The event is expected in each new lead's Events list.
        Assert.Equal("Tasting", lead["Events"][0]["Name"].AsString);
        Assert.NotNull(ByEmail(ctx, "TorveraLeads", "bob@example.com"));
    }

    [Fact]
    public async Task AddFactoryStoreTorveraContact_stores_the_lead_its_order_and_items()
    {
        var ctx = new AreaContext(_fx);
        var command = new
        {
            Salutation = "Mr", FirstName = "Tom", LastName = "T", Email = "tom@example.com", Phone = "", Shop = "Outlet", JoinedFrom = "factory",
            BillingAddressLine = "", BillingStreet = "", BillingCity = "", BillingState = "", BillingPostalCode = "", BillingCountry = "",
            ShippingAddressLine = "", ShippingStreet = "", ShippingCity = "", ShippingState = "", ShippingPostalCode = "", ShippingCountry = "",
            OrderId = 77, Date = "2024-05-01", TotalValue = 12.5, Currency = "CHF",
            Products = new[] { new { ProductId = 5, ProductName = "Bar", Quantity = 2, UnitPrice = 6.25, Discount = 0 } },
        };

        // A minimal body with OrderId 0 is refused by the greater-than-zero rule.
        var (_, bad) = await _fx.Send("commands", "AddFactoryStoreTorveraContactCommand", new { command.Email, Shop = "Outlet", JoinedFrom = "f", OrderId = 0 }, ctx.Security);
        var (status, body) = await _fx.Send("commands", "AddFactoryStoreTorveraContactCommand", command, ctx.Security);

        Assert.Contains("'Order Id' must be greater than '0'.", Errors(bad));
        // Success is reported as HttpStatusCode 202 inside the body.
        Assert.Equal(202, (int)body["HttpStatusCode"]);
        var lead = ByEmail(ctx, "TorveraLeads", "tom@example.com");
        // The order and its items are linked to the lead through CustomerId equal to the lead's
        // _id, and one product gives one item.
        Assert.Equal(1, ctx.C("TorveraOrders").CountDocuments(new BsonDocument("CustomerId", lead["_id"])));
        Assert.Equal(1, ctx.C("TorveraItems").CountDocuments(new BsonDocument("CustomerId", lead["_id"])));

        // Resending the same OrderId 77 still leaves a single order, so the order is not
        // duplicated.
        await _fx.Send("commands", "AddFactoryStoreTorveraContactCommand", command, ctx.Security);
        Assert.Equal(1, ctx.C("TorveraOrders").CountDocuments(new BsonDocument("CustomerId", lead["_id"])));
    }

    [Fact]
    public async Task AddTorveraTabletConnection_creates_a_lead()
    {
        var ctx = new AreaContext(_fx);
        var command = new { Salutation = "Ms", FirstName = "Tab", LastName = "Let", Email = "tab@example.com", Phone = "", JoinedFrom = "tablet", StoreId = 3, City = "Basel", Country = "Switzerland" };

        var (_, bad) = await _fx.Send("commands", "AddTorveraTabletConnectionCommand", new { Email = "" }, ctx.Security);
        var (status, body) = await _fx.Send("commands", "AddTorveraTabletConnectionCommand", command, ctx.Security);

        Assert.Contains("'Email' must not be empty.", Errors(bad));
        Assert.Equal(200, status);
        Assert.Empty(Errors(body));
        Assert.Equal("Tab", ByEmail(ctx, "TorveraLeads", "tab@example.com")["FirstName"].AsString);
    }

    [Fact]
    public async Task AddTorveraTabletConnection_update_stores_the_country_of_a_new_address()
    {
        var ctx = new AreaContext(_fx);
        // The first call has no City or Country, so the lead is created without an address.
        // withAddress is then sent twice.
        var command = new { Salutation = "Ms", FirstName = "Tab", LastName = "Let", Email = "tab@example.com", Phone = "", JoinedFrom = "tablet", StoreId = 3 };
        var withAddress = new { command.Salutation, command.FirstName, command.LastName, command.Email, command.Phone, command.JoinedFrom, command.StoreId, City = "Basel", Country = "Switzerland" };

        await _fx.Send("commands", "AddTorveraTabletConnectionCommand", command, ctx.Security);
        await _fx.Send("commands", "AddTorveraTabletConnectionCommand", withAddress, ctx.Security);
        var (status, _) = await _fx.Send("commands", "AddTorveraTabletConnectionCommand", withAddress, ctx.Security);

        Assert.Equal(200, status);
        // Two identical sends with an address still leave a single address, and its country
        // carries the name sent.
        var address = Assert.Single(ByEmail(ctx, "TorveraLeads", "tab@example.com")["Addresses"].AsBsonArray);
        Assert.Equal("Switzerland", address["Country"]["Name"].AsString);
    }

}
