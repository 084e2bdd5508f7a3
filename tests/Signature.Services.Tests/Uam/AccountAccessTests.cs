/*
 * Runs account access commands through the UamBase helpers, whose Context is overridden here to
 * add a SiteId. Each test stores the users, persons or login links it needs, then checks the
 * command's answer and, where the command writes, the stored document. The verification test
 * chains two commands through the key store. The first stores a value keyed by the returned
 * RequestId, and the second trades its OTP for an activation link.
 */
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Bson;
using Xunit;

namespace Signature.Services.Tests.Uam;

[Collection("service")]
public class AccountAccessTests : UamBase
{
    public AccountAccessTests(ServiceFixture service) : base(service) { }

    protected override object Context => new { TenantId = Tenant, UserId, OrganizationId = Org, SiteId = "signature-site", Roles = new[] { "admin" } };

    [Fact]
    public async Task CheckUserStatus_answers_whether_the_person_of_the_login_link_is_active_in_the_organization()
    {
        var personId = Guid.NewGuid().ToString();
        await Coll("Persons").InsertOneAsync(new BsonDocument { { "_id", personId }, { "Active", true }, { "OrganizationList", new BsonArray { new BsonDocument("OrganizationId", Org) } } });
        await Coll("LogInLinks").InsertOneAsync(new BsonDocument { { "_id", "link-" + personId }, { "PersonId", personId } });

        // The link leads to the person, who is active and lists Org, so the check succeeds.
        var (_, body) = await Send("CheckUserStatusCommand", new { LinkId = "link-" + personId, OrganizationId = Org });
        Assert.True((bool)body["Success"]);

        (_, body) = await Send("CheckUserStatusCommand", new { LinkId = "missing", OrganizationId = Org });
        // These answers carry a flat Errors list of strings, unlike the Errors.Errors objects
        // returned by other commands.
        Assert.Equal("Item not found in LogInLinks", (string)body["Errors"][0]);
        (_, body) = await Send("CheckUserStatusCommand", new { LinkId = "x" });
        Assert.Equal("LinkId Or OrganizationId cannot be null", (string)body["Errors"][0]);
    }

    [Fact]
    public async Task EnableDisable2Factor_turns_it_off_and_enabling_needs_a_valid_code()
    {
        await Coll("Users").InsertOneAsync(new BsonDocument { { "_id", UserId }, { "TwoFactorEnabled", true } });

        // Disabling needs no code and changes the caller's own user, the one stored under UserId
        // from the base.
        var (_, body) = await Send("EnableDisable2FactorForUserCommand", new { TwoFactorEnabled = false });
        Assert.True((bool)body["Success"]);
        Assert.False((await One("Users", "_id", UserId))["TwoFactorEnabled"].AsBoolean);

        (_, body) = await Send("EnableDisable2FactorForUserCommand", new { TwoFactorEnabled = true, TwoFactorId = "f", TwoFactorCode = "123456" });
        // An invented code is refused, and the stored flag stays false.
        Assert.False((bool)body["Success"]);
        Assert.Equal("Invalid two-factor code", (string)body["Errors"][0]);
        Assert.False((await One("Users", "_id", UserId))["TwoFactorEnabled"].AsBoolean);
    }

    [Fact]
    public async Task RecoverAccount_asks_an_email_of_a_known_user()
    {
        var (_, body) = await Send("RecoverAccountCommand", new { Email = "" });
        // An empty email fails on Email and an unknown one on Result; only a stored user's address
        // passes.
        Assert.Equal("Email", (string)body["Errors"]["Errors"][0]["PropertyName"]);
        (_, body) = await Send("RecoverAccountCommand", new { Email = "nobody@127.0.0.1" });
        Assert.Equal("Result", (string)body["Errors"]["Errors"][0]["PropertyName"]);

        await SeedUser("rec@127.0.0.1");
        (_, body) = await Send("RecoverAccountCommand", new { Email = "rec@127.0.0.1" });
        Assert.True((bool)body["Errors"]["IsValid"]);
    }

    [Fact]
    public async Task VerifyUserAccount_mails_a_code_and_GenerateActivationLink_trades_it_for_a_link()
    {
        await Coll("Users").InsertOneAsync(new BsonDocument { { "_id", Guid.NewGuid().ToString() }, { "Email", "new@127.0.0.1" }, { "Active", false }, { "Language", "en-US" } });

        var (_, body) = await Send("VerifyUserAccountCommand", new { Email = "new@127.0.0.1" });

        Assert.True((bool)body["Status"]);
        var requestId = (string)body["RequestId"];
        // The stored value holds parts joined by :::, and the OTP is the second part.
        var otp = (await Service.Services.GetRequiredService<IKeyStore>().GetValueAsync(requestId)).Split(":::")[1];
        (_, body) = await Send("GenerateActivationLinkCommand", new { RequestId = requestId, Otp = "x" + otp });
        // A wrong OTP leaves the request usable, since the correct OTP afterwards still yields a
        // link.
        Assert.Contains("OTP_MISMATCH", body.ToString());

        (_, body) = await Send("GenerateActivationLinkCommand", new { RequestId = requestId, Otp = otp });

        Assert.StartsWith("http://127.0.0.1:5080/activate/", body.ToString().Split('"').First(x => x.StartsWith("http")));
        (_, body) = await Send("GenerateActivationLinkCommand", new { RequestId = requestId, Otp = otp });
        // A successful trade uses up the request, so the same pair now reports
        // REQUEST_ID_NOT_FOUND.
        Assert.Contains("REQUEST_ID_NOT_FOUND", body.ToString());
    }
}
