/*
 * Checks which signatory details the service returns for an email. The cases seed a person, a lead
 * of the caller's organization, both or neither. A second test checks that saving a feature role
 * map succeeds.
 */
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using MongoDB.Bson;
using Xunit;

namespace Signature.Services.Tests.Signature;

[Collection("service")]
public class SignatoryAndFeatureTests
{
    private readonly ServiceFixture _service;

    public SignatoryAndFeatureTests(ServiceFixture service) => _service = service;

    /// <summary>
    /// A person found by email wins over the lead, and Editable is true only when the caller
    /// created the person or when no person exists. Phones are masked, keeping four leading and two
    /// trailing characters: +41791234567 gives +417******67 and +4170000000 gives +417*****00. With
    /// neither record, FirstName and Phone come back null.
    /// </summary>
    [Theory]
    [InlineData("caller", "", "Ida", "+417******67", true)]
    [InlineData("other", null, "Ida", "+417******67", false)]
    [InlineData("other", "+4170000000", "Ida", "+417******67", false)]
    [InlineData(null, "+4170000000", "Lead", "+417*****00", true)]
    [InlineData(null, null, null, "", true)]
    public async Task GetSpecificSignetory_answers_the_signatory_details_and_whether_they_may_be_edited(string personBy, string leadPhone, string firstName, string phone, bool editable)
    {
        var seed = new Seed(_service);
        if (personBy != null)
            seed.Of<Person>().InsertOne(new Person { ItemId = Guid.NewGuid().ToString(), Email = "ida@acme.test", FirstName = "Ida", PhoneNumber = "+41791234567", CreatedBy = personBy == "caller" ? seed.Caller : "someone" });
        if (leadPhone != null)
            seed.Of<BsonDocument>("ArcLeads").InsertOne(new BsonDocument { { "_id", "l1" }, { "OrganizationId", seed.Org }, { "FirstName", "Lead" }, { "Phone", leadPhone }, { "Emails", new BsonArray { new BsonDocument("Email", "ida@acme.test") } } });
        var (status, body) = await _service.Send("commands", "GetSpecificSignetoryCommand", new { Email = "ida@acme.test" }, seed.Context());
        Assert.Equal(200, status);
        Assert.Equal((firstName, phone, editable), ((string)body["FirstName"], (string)body["Phone"] ?? "", (bool)body["Editable"]));
    }

    [Fact]
    public async Task SaveFeatureRoleMap_passes_the_feature_changes_to_user_access_management()
    {
        var (status, body) = await _service.Send("commands", "SaveFeatureRoleMapCommand", new { RoleName = "sign", NewFeatureIds = new[] { "f1" }, FeatureIdsToBeRemoved = new[] { "f2" } }, new Seed(_service).Context());
        Assert.Equal(200, status);
        Assert.Empty(body["Errors"]["Errors"]);
    }
}
