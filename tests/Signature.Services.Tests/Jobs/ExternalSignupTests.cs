/*
 * Checks the external signup command. A signup is stored once per email, a second signup with the
 * same email is refused with a message naming the source, and an empty first name fails
 * validation. A small builder makes the requests, differing only in email and first name.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Jobs;

[Collection("service")]
public class ExternalSignupTests : JobTestBase
{
    public ExternalSignupTests(ServiceFixture service) : base(service) { }

    /// <summary>
    /// Every field except the email and first name is fixed, so a second call with the same email
    /// is a true duplicate of the first.
    /// </summary>
    private object Signup(string email, string firstName = "Ada") => new
    {
        FirstName = firstName, LastName = "L", OrganizationName = "Org", UserEmail = email, PhoneNumber = "+4911", Period = "monthly", Source = "web",
        Region = new { CountryCode = "DE", CurrencyCode = "EUR" }, PackageDetails = new[] { new { ItemId = "p1", FeatureName = "sign", Price = 1.0, Quentity = 1 } }
    };

    [Fact]
    public async Task ExternalSignup_records_the_signup_once_per_email()
    {
        // A random email keeps the duplicate check from matching signups made by other tests
        // against the shared service.
        var email = Guid.NewGuid().ToString("N") + "@127.0.0.1";

        var (status, body) = await Send("ExternalSignupCommand", Signup(email));
        Assert.Equal(200, status);
        Assert.Empty(body["Errors"]["Errors"]);
        // Exactly one stored record for the email shows the first signup was written once.
        Assert.Equal(1, await Coll("SignupToDalsalixAppFromExteranlSources").CountDocumentsAsync(new BsonDocument("Email", email)));

        (_, body) = await Send("ExternalSignupCommand", Signup(email));
        // The refusal message includes the request's Source value, "web".
        Assert.Equal("This user has already created organization by web", (string)body["Errors"]["Errors"][0]["ErrorMessage"]);
    }

    [Fact]
    public async Task ExternalSignup_without_a_first_name_is_refused()
    {
        // Only the first name is blanked, so any validation error has to point at FirstName.
        var (_, body) = await Send("ExternalSignupCommand", Signup("x@127.0.0.1", firstName: ""));
        Assert.Contains(body["Errors"]["Errors"], e => (string)e["PropertyName"] == "FirstName");
    }
}
