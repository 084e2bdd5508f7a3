/*
 * Tests the SSO login command, whose configurations and organizations live in the signature-tenant
 * database and not in the per-test tenant database. ServiceTenant therefore opens that database
 * directly on the fixture's Mongo port. SeedConfiguration writes one SsoConfigurations document
 * tied to this test's Tenant, a site id and an organization. The command refuses an unknown
 * configuration, an organization missing from ArcCompanys and a site other than the caller's, each
 * with its own message. On success it stores the token in the service's IKeyStore under a new id
 * carried by the redirect URL, which the tests read back.
 */
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Uam;

/// <summary>
/// SsoLogin reads its configuration from the service's own tenant (ApiConfiguration:Tenant). The external
/// token path reads the posted HTTP request, which the gateway hands in.
/// </summary>
[Collection("service")]
public class SsoLoginTests : UamBase
{
    public SsoLoginTests(ServiceFixture service) : base(service) { }

    /// <summary>
    /// Adds SiteId and OauthBearerToken to the context: the site must match a non-external
    /// configuration's SiteId, and the bearer token is what a non-external login stores.
    /// </summary>
    protected override object Context => new { TenantId = Tenant, SiteId = "site-" + Tenant, OrganizationId = Org, UserId, OauthBearerToken = "bearer-" + Tenant };

    private IMongoCollection<BsonDocument> ServiceTenant(string name) =>
        new MongoClient($"mongodb://127.0.0.1:{Service.Mongo.Port}").GetDatabase("signature-tenant").GetCollection<BsonDocument>(name);

    private async Task<string> SeedConfiguration(string organizationId, string siteId, bool isExternal = false)
    {
        var id = Guid.NewGuid().ToString();
        await ServiceTenant("SsoConfigurations").InsertOneAsync(new BsonDocument { { "_id", id }, { "TenantId", Tenant }, { "SiteId", siteId }, { "OrganizationId", organizationId }, { "IsExternal", isExternal }, { "PropertyName", "id_token" }, { "Param", "sso" }, { "DefaultRoute", "home" } });
        return id;
    }

    [Fact]
    public async Task SsoLogin_keeps_the_callers_token_under_a_new_id_and_redirects_with_it()
    {
        await ServiceTenant("ArcCompanys").InsertOneAsync(new BsonDocument("_id", Org));
        var configId = await SeedConfiguration(Org, "site-" + Tenant);

        var (status, body) = await Send("SsoLoginCommand", new { ConfigId = configId });

        Assert.Equal(200, status);
        var url = (string)body["RedirectUrl"];
        Assert.Contains("/login/sso?success=true&appName=home&tokenId=", url);
        // The key is the text after tokenId= in the URL; the stored value is JSON holding the
        // token and the configuration id.
        var stored = await Service.Services.GetRequiredService<IKeyStore>().GetValueAsync(url.Split("tokenId=")[1]);
        Assert.Contains("\"Token\":\"bearer-" + Tenant + "\"", stored);
        Assert.Contains(configId, stored);
    }

    [Fact]
    public async Task SsoLogin_external_keeps_the_token_posted_under_the_configured_property()
    {
        await ServiceTenant("ArcCompanys").InsertOneAsync(new BsonDocument("_id", Org));
        // any-site differs from the caller's site, yet the login succeeds, so the site check does
        // not stop an external configuration.
        var configId = await SeedConfiguration(Org, "any-site", isExternal: true);

        // A dictionary is sent so a field can be named id_token, matching the configuration's
        // PropertyName; the token is taken from that field instead of the caller's bearer token.
        var (status, body) = await Send("SsoLoginCommand", new Dictionary<string, string> { ["ConfigId"] = configId, ["id_token"] = "external-" + Tenant });

        Assert.Equal(200, status);
        var stored = await Service.Services.GetRequiredService<IKeyStore>().GetValueAsync(((string)body["RedirectUrl"]).Split("tokenId=")[1]);
        Assert.Contains("\"Token\":\"external-" + Tenant + "\"", stored);
    }

    [Fact]
    public async Task SsoLogin_refuses_an_unknown_configuration_a_missing_organization_and_another_site()
    {
        var (_, body) = await Send("SsoLoginCommand", new { ConfigId = "missing" });
        Assert.Equal("You are not allowed. Please contact your vendor.", (string)body["ErrorMessage"]);

        (_, body) = await Send("SsoLoginCommand", new { ConfigId = await SeedConfiguration(Guid.NewGuid().ToString(), "site-" + Tenant) });
        Assert.Equal("Your organization has not been created yet. Please contact your vendor.", (string)body["ErrorMessage"]);

        await ServiceTenant("ArcCompanys").InsertOneAsync(new BsonDocument("_id", Org));
        (_, body) = await Send("SsoLoginCommand", new { ConfigId = await SeedConfiguration(Org, "another-site") });
        Assert.Equal("Your tenant/site id is wrong. Please contact your vendor.", (string)body["ErrorMessage"]);
    }
}
