/*
 * Posts contact form dictionaries to CreateContactForTorveraCommand, then checks the TorveraLeads
 * collection and the lead-service calls in the platform services log. A first submission creates a
 * lead and logs an Add. A second submission for the same address merges into that lead and logs an
 * Edit. A contact without StoreId is refused.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Signature;

[Collection("service")]
public class TorveraTests
{
    private readonly ServiceFixture _service;

    public TorveraTests(ServiceFixture service) => _service = service;

    /// <summary>
    /// Every field travels as a string, and tests override single entries such as StoreId.
    /// </summary>
    private static Dictionary<string, string> Contact(string email, string message) => new()
    {
        ["Salutation"] = "Ms", ["FirstName"] = "Gia", ["LastName"] = "Ho", ["CompanyName"] = "", ["Email"] = email,
        ["PhoneNumber"] = "0041791234567", ["AddressLine"] = "Main 1", ["City"] = "Bern", ["PostalCode"] = "3000", ["Country"] = "Switzerland",
        ["Subject"] = "Hi", ["Message"] = message, ["CreatedDate"] = "2024-01-02", ["DateOfBirth"] = "03/05/1990",
        ["StoreId"] = "4", ["WebsiteId"] = "7", ["CreatedIn"] = "de_ch",
    };

    [Fact]
    public async Task CreateContactForTorvera_stores_a_new_lead_then_merges_a_second_submission_into_it()
    {
        var seed = new Seed(_service);
        var email = Guid.NewGuid().ToString("N") + "@shop.test";
        var (status, body) = await _service.Send("commands", "CreateContactForTorveraCommand", Contact(email, "first"), seed.Context());
        Assert.Equal(200, status);
        Assert.True((bool)body);
        var lead = seed.Of<BsonDocument>("TorveraLeads").Find(_ => true).Single();
        // A date of birth whose first field is 03 yields MonthOfBirth Mar, and the leading 00 of
        // the phone becomes +.
        Assert.Equal(("Torvera CH Store", "Mar", "+41791234567"), (lead["JoinedForm"].AsString, lead["MonthOfBirth"].AsString, lead["PhoneNumbers"][0]["Phone"].AsString));
        Assert.Contains(_service.PlatformServicesLog.Split('\n'), l => l.Contains("/api/lead-service/Contacts") && l.Contains(email) && l.Contains("\"operationType\":\"Add\""));

        (_, body) = await _service.Send("commands", "CreateContactForTorveraCommand", Contact(email.ToUpper(), "second"), seed.Context());
        Assert.True((bool)body);
        lead = seed.Of<BsonDocument>("TorveraLeads").Find(_ => true).Single();
        // The upper-cased address still finds the first lead, and the messages accumulate in
        // Coversations in submission order.
        Assert.Equal(new[] { "first", "second" }, lead["Coversations"].AsBsonArray.Select(x => x["BodyText"].AsString));
        // The Edit line is matched on the lower-case address, although the second submission sent
        // it upper-cased.
        Assert.Contains(_service.PlatformServicesLog.Split('\n'), l => l.Contains(email) && l.Contains("\"operationType\":\"Edit\""));
    }

    [Fact]
    public async Task CreateContactForTorvera_refuses_a_contact_without_store()
    {
        var seed = new Seed(_service);
        var contact = Contact(Guid.NewGuid().ToString("N") + "@shop.test", "m");
        contact["StoreId"] = "";
        var (_, body) = await _service.Send("commands", "CreateContactForTorveraCommand", contact, seed.Context());
        // Refusal is a false body rather than an error status, and no lead is stored.
        Assert.False((bool)body);
        Assert.Equal(0, seed.Of<BsonDocument>("TorveraLeads").CountDocuments(_ => true));
    }
}
