/*
 * Tests commands that forward work to other platform services, checking the request lines they
 * leave in the fixture's PlatformServicesLog. One test follows the resend of an activation email
 * through its refusal, first send, repeated send and forced send. Another stores a configuration
 * and uses it to fetch a client token before forwarding a call. A third checks that both
 * configuration commands refuse invalid input.
 */
using Xunit;

namespace Signature.Services.Tests.Jobs;

[Collection("service")]
public class PlatformCallTests : JobTestBase
{
    public PlatformCallTests(ServiceFixture service) : base(service) { }

    [Fact]
    public async Task ActivationEmail_asks_UAM_to_resend_once_then_refuses_until_forced()
    {
        var user = Guid.NewGuid().ToString();

        // An empty UserId is refused, and the next assert confirms nothing was forwarded to the
        // resend endpoint for it.
        var (_, refused) = await Send("ActivationEmailCommand", new { UserId = "" });
        Assert.Equal("This action is not possible", (string)refused["Errors"]["Errors"][0]["ErrorMessage"]);
        Assert.DoesNotContain("ResendActivationEmail {\"UserId\":\"\"}", Service.PlatformServicesLog);

        var (status, body) = await Send("ActivationEmailCommand", new { UserId = user });
        Assert.Equal(200, status);
        Assert.Empty(body["Errors"]["Errors"]);
        Assert.Contains($"POST /UserAccessManagement/SecurityCommand/ResendActivationEmail {{\"UserId\":\"{user}\"}}", Service.PlatformServicesLog);

        (_, body) = await Send("ActivationEmailCommand", new { UserId = user });
        // A second resend for the same user is refused, so the first send is remembered between
        // requests.
        Assert.Equal("Resend Activation Email already sent", (string)body["Errors"]["Errors"][0]["ErrorMessage"]);

        (_, body) = await Send("ActivationEmailCommand", new { UserId = user, ForceSend = true });
        // ForceSend overrides that refusal for an already sent email.
        Assert.Empty(body["Errors"]["Errors"]);
    }

    [Fact]
    public async Task ExternalUILM_takes_a_client_token_from_the_stored_config_and_forwards_the_call()
    {
        var configId = Guid.NewGuid().ToString();
        var clientId = "uilm-" + Guid.NewGuid().ToString("N");
        // The configuration is stored for the test's own organization, which is what allows it;
        // the random client id keeps the log lines specific to this test.
        var (status, body) = await Send("CreateUILMConfigCommand", new { ItemId = configId, TokenUrl = "http://127.0.0.1/token", SiteName = "http://127.0.0.1/site", ClientId = clientId, ClientSecret = "s", Name = "n", OrganizationId = Org });
        Assert.Equal(200, status);
        Assert.True((bool)body["ExecutionStatus"]);

        (status, body) = await Send("ExternalUILMCommand", new { Verb = 2, Payload = "{\"Key\":\"" + clientId + "\"}", Path = "Key/Save", ConfigId = configId });

        Assert.Equal(200, status);
        Assert.Equal("{}", (string)body);
        var log = Service.PlatformServicesLog;
        // The token is fetched with the client credentials grant, using the client id and secret
        // from the stored configuration.
        Assert.Contains($"POST /v1/identity/token grant_type=client_credentials&client_id={clientId}&client_secret=s", log);
        // The forwarded call goes to the given Path under /api/uilm/v1/ with the payload
        // unchanged.
        Assert.Contains($"POST /api/uilm/v1/Key/Save {{\"Key\":\"{clientId}\"}}", log);
    }

    [Fact]
    public async Task Invalid_UILM_commands_are_refused()
    {
        // A configuration for a random organization is refused with a message in Errors.
        var (_, body) = await Send("CreateUILMConfigCommand", new { ItemId = Guid.NewGuid().ToString(), TokenUrl = "t", SiteName = "s", ClientId = "c", ClientSecret = "s", Name = "n", OrganizationId = Guid.NewGuid().ToString() });
        Assert.False((bool)body["ExecutionStatus"]);
        Assert.Contains("Your are not allowed to add the config", body["Errors"].Values<string>());

        (_, body) = await Send("ExternalUILMCommand", new { Verb = 1, Payload = "{}", Path = "", ConfigId = "x" });
        Assert.False((bool)body["Success"]);
    }
}
