/*
 * Tests the command that turns a stored activation request and its one-time code into an
 * activation link. Request seeds an inactive user and writes a key-store entry under a new request
 * id, whose value joins the email and the code with three colons. Each test then sends the command
 * with a security context naming tenant and site, and checks the link, the error code and the key
 * store.
 */
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Xunit;

namespace Signature.Services.Tests.Signature;

[Collection("service")]
public class ActivationLinkTests
{
    private readonly ServiceFixture _service;

    public ActivationLinkTests(ServiceFixture service) => _service = service;

    /// <summary>
    /// Returns the key store as well, so tests can check that the request key is used up and read
    /// what the link points at.
    /// </summary>
    private (Seed Seed, string RequestId, IKeyStore Keys) Request(string email)
    {
        var seed = new Seed(_service);
        seed.Of<User>().InsertOne(new User { ItemId = Guid.NewGuid().ToString(), Email = email, UserName = email, Language = "de-DE", Active = false });
        var keys = _service.Services.GetRequiredService<IKeyStore>();
        var requestId = Guid.NewGuid().ToString();
        // 123456 is the code a matching Otp must equal. 300 is the expiry handed to the store.
        keys.AddKeyWithExprity(requestId, email + ":::123456", 300);
        return (seed, requestId, keys);
    }

    [Fact]
    public async Task GenerateActivationLink_swaps_the_request_and_otp_for_an_activation_link()
    {
        var (seed, requestId, keys) = Request("eve@acme.test");
        var context = new { TenantId = seed.Tenant, SiteId = "signature-site", OrganizationId = seed.Org };
        var (status, body) = await _service.Send("commands", "GenerateActivationLinkCommand", new { RequestId = requestId, Otp = "123456" }, context);
        Assert.Equal(200, status);
        Assert.True((bool)body["Status"]);
        var link = (string)body["ActivationLink"];
        // The link ends in a 36-character id followed by the user's language, which is de-DE as
        // seeded.
        Assert.Matches("^http://127.0.0.1:5080/activate/[0-9a-f-]{36}/de-DE$", link);
        // The request key is removed once used, so the same request and code cannot produce a
        // second link.
        Assert.False(keys.KeyExists(requestId));
        // The second-to-last path segment is a new key-store key, and it holds the user as JSON.
        var stored = JsonConvert.DeserializeObject<User>(await keys.GetValueAsync(link.Split('/')[^2]));
        Assert.Equal("eve@acme.test", stored.Email);
    }

    /// <summary>
    /// A null request id means the one Request just stored. Each row breaks one thing: an unknown
    /// id, a wrong code, an unknown site or an empty code.
    /// </summary>
    [Theory]
    [InlineData("no-such-request", "123456", "signature-site", "REQUEST_ID_NOT_FOUND")]
    [InlineData(null, "654321", "signature-site", "OTP_MISMATCH")]
    [InlineData(null, "123456", "no-such-site", "NOT_VALID_SITE")]
    [InlineData(null, "", "signature-site", "INVALID_REQUEST_PAYLOAD")]
    public async Task GenerateActivationLink_refuses_a_wrong_request(string requestId, string otp, string site, string error)
    {
        var (seed, knownId, keys) = Request("fay@acme.test");
        // Unlike the success test, this context has no OrganizationId.
        var (_, body) = await _service.Send("commands", "GenerateActivationLinkCommand", new { RequestId = requestId ?? knownId, Otp = otp }, new { TenantId = seed.Tenant, SiteId = site });
        Assert.False((bool)body["Status"]);
        Assert.Equal(error, (string)body["Error"]);
        Assert.Null(body["ActivationLink"].ToObject<string>());
    }
}
