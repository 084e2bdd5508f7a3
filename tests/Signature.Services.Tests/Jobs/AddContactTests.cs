/*
 * Tests for the add-contact command that send contact payloads through Send and read the resulting
 * lead back from the ArcLeads collection. The first call for an email inserts a lead, and a later
 * call with the same email merges into that lead instead of adding one. A payload with neither
 * email nor phone is refused with a validation error. The Contact helper builds a payload with a
 * fixed last name and birth date, so only email, first name and tags vary.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Jobs;

[Collection("service")]
public class AddContactTests : JobTestBase
{
    public AddContactTests(ServiceFixture service) : base(service) { }

    private object Contact(string email, string firstName, params string[] tags) =>
        new { Salutation = "", FirstName = firstName, LastName = "Lovelace", JoinedFrom = "web", Email = email, MetaTags = tags, DateOfBirth = "10/12/1990" };

    [Fact]
    public async Task AddContact_inserts_a_lead_then_merges_a_second_one_with_the_same_email()
    {
        // A random GUID mailbox makes each run's email unique, so the SingleAsync lookups find
        // exactly one lead.
        var email = Guid.NewGuid().ToString("N") + "@127.0.0.1";

        // The email is sent upper-cased but looked up below in lower case, so the stored email is
        // expected to be lowercased.
        var (status, body) = await Send("AddContactCommand", Contact(email.ToUpper(), "Ada", "vip"));
        Assert.Equal(200, status);
        Assert.Equal("Successfully added a new contact", (string)body["ExternalError"]);
        var lead = await Coll("ArcLeads").Find(new BsonDocument("Email", email)).SingleAsync();
        Assert.Equal(Org, lead["OrganizationId"].AsString);
        // "10/12/1990" is read day first: month 12 gives "Dec", and the stored instant, turned
        // into local time, is midnight on 10 December 1990.
        Assert.Equal("Dec", lead["MonthOfBirth"].AsString);
        Assert.Equal(new DateTime(1990, 12, 10), lead["DateOfBirth"].ToLocalTime());

        (_, body) = await Send("AddContactCommand", Contact(email, "Augusta", "VIP", "new"));
        Assert.Equal("Successfully updated a new contact", (string)body["ExternalError"]);
        lead = await Coll("ArcLeads").Find(new BsonDocument("Email", email)).SingleAsync();
        Assert.Equal("Augusta", lead["FirstName"].AsString);
        // Tags merge without regard to case: the stored "vip" plus the new "VIP" and "new" give
        // ["vip", "new"].
        Assert.Equal(new BsonArray { "vip", "new" }, lead["MetaTags"]);
    }

    [Fact]
    public async Task AddContact_update_with_the_same_address_keeps_one_address()
    {
        var email = Guid.NewGuid().ToString("N") + "@127.0.0.1";
        var contact = new { Salutation = "", FirstName = "Ada", LastName = "Lovelace", JoinedFrom = "web", Email = email,
            AddressLine = "Floor 2", Street = "Main St 1", City = "Bern", State = "BE", PostalCode = "3000", Country = "Switzerland" };

        await Send("AddContactCommand", contact);
        var (status, _) = await Send("AddContactCommand", contact);

        Assert.Equal(200, status);
        // Sending the identical address twice must leave a single entry in Addresses, not a
        // duplicate.
        var address = Assert.Single((await Coll("ArcLeads").Find(new BsonDocument("Email", email)).SingleAsync())["Addresses"].AsBsonArray);
        Assert.Equal("Floor 2", address["AddressLine"].AsString);
    }

    [Fact]
    public async Task AddContact_without_email_or_phone_is_refused()
    {
        var (_, body) = await Send("AddContactCommand", new { Salutation = "", FirstName = "A", LastName = "B", JoinedFrom = "web" });
        Assert.Contains(body["Errors"]["Errors"], e => (string)e["PropertyName"] == "Email");
    }
}
