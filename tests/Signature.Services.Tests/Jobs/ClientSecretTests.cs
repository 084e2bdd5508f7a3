/*
 * Exercises the client credential commands end to end, inheriting the per-test collections and
 * request sending from JobTestBase. One test creates a credential and reads it back through the
 * organization query. Another queries an unrelated organization and expects an empty answer. A
 * third switches an existing credential off and asks about an unknown one.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Jobs;

[Collection("service")]
public class ClientSecretTests : JobTestBase
{
    public ClientSecretTests(ServiceFixture service) : base(service) { }

    [Fact]
    public async Task ClientSecret_is_stored_with_the_callers_role_and_read_back_by_its_organization()
    {
        // The caller's user record needs an organization-scoped admin role, because the created
        // credential copies the caller's roles, as asserted below.
        await Coll("Users").InsertOneAsync(new BsonDocument { { "_id", UserId }, { "Roles", new BsonArray { "admin_" + Org } } });
        var clientId = Guid.NewGuid().ToString();

        var (status, body) = await Send("ClientSecretCommand", new { Id = clientId, Tags = new[] { "api" } });

        Assert.Equal(200, status);
        var secret = (string)body["ClientSecret"];
        // Only the prefix is fixed, so the test checks the prefix and keeps the generated secret
        // to compare it with the one read back later.
        Assert.StartsWith("Slz", secret);
        var stored = await Coll("ClientCredentials").Find(new BsonDocument("_id", clientId)).SingleAsync();
        Assert.Equal(new BsonArray { "admin_" + Org }, stored["Roles"]);
        Assert.Equal(Org, stored["OrganizationId"].AsString);

        (status, body) = await Send("GetClientSecretCommand", new { OrganizationId = Org });
        Assert.Equal(200, status);
        // Assert.Single also proves that the query returns only this organization's credential,
        // and no other left in the shared store.
        var credential = Assert.Single(body["ClientCredentials"]);
        Assert.Equal(clientId, (string)credential["ClientId"]);
        Assert.Equal(secret, (string)credential["ClientSecret"]);
        // The secret comes back unmasked, so the exact string returned at creation can be compared
        // directly.
        Assert.False((bool)credential["IsMasked"]);
        Assert.True((bool)credential["Active"]);
    }

    [Fact]
    public async Task GetClientSecret_for_another_organization_answers_nothing()
    {
        var (status, body) = await Send("GetClientSecretCommand", new { OrganizationId = Guid.NewGuid().ToString() });
        Assert.Equal(200, status);
        // A 200 status with no content reaches the test either as a missing body or as a JSON null
        // token, so either one passes.
        Assert.True(body == null || body.Type == Newtonsoft.Json.Linq.JTokenType.Null);
    }

    [Fact]
    public async Task ActiveDeactiveClientSecret_marks_the_client_and_reports_an_unknown_one()
    {
        var clientId = Guid.NewGuid().ToString();
        // The seed starts with IsMarkedToDelete set to false, so the change asserted below is
        // caused by the deactivation and not by the seed.
        await Coll("ClientCredentials").InsertOneAsync(new BsonDocument { { "_id", clientId }, { "OrganizationId", Org }, { "IsMarkedToDelete", false } });

        // Action false deactivates the client, and the stored flag this sets is IsMarkedToDelete,
        // which is then true.
        var (status, body) = await Send("ActiveDeactiveClientSecretCommand", new { ClientId = clientId, Action = false });
        Assert.Equal(200, status);
        Assert.Equal("Client deactivated", (string)body["Message"]);
        Assert.True((await Coll("ClientCredentials").Find(new BsonDocument("_id", clientId)).SingleAsync())["IsMarkedToDelete"].AsBoolean);

        (_, body) = await Send("ActiveDeactiveClientSecretCommand", new { ClientId = "missing", Action = true });
        // An unknown client id is reported through Success being false; the status code is not
        // checked here.
        Assert.False((bool)body["Success"]);
    }
}
