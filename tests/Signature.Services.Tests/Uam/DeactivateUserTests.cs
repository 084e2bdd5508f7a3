/*
 * Deactivates a seeded user and checks the user, its person and the archive record, then checks
 * that an unknown user id is refused.
 */
using MongoDB.Bson;
using Xunit;

namespace Signature.Services.Tests.Uam;

[Collection("service")]
public class DeactivateUserTests : UamBase
{
    public DeactivateUserTests(ServiceFixture service) : base(service) { }

    [Fact]
    public async Task DeactivateUser_removes_the_organization_archives_the_user_and_deactivates_it()
    {
        var id = await SeedUser("d@127.0.0.1", "admin_" + Org, "appuser");

        var (status, body) = await Send("DeactivateUserCommand", new { UserId = id, Tags = new[] { "t" } });

        Assert.Equal(200, status);
        Assert.True((bool)body["Errors"]["IsValid"]);
        var user = await One("Users", "_id", id);
        Assert.False(user["Active"].AsBoolean);
        // Only the role tied to Org is removed; appuser stays.
        Assert.Equal(new BsonArray { "appuser" }, user["Roles"]);
        var person = await One("Persons", "CreatedBy", id);
        Assert.False(person["Active"].AsBoolean);
        Assert.Empty(person["OrganizationList"].AsBsonArray);
        var archived = await One("ArcDeactivatedUsers", "UserId", id);
        Assert.Equal(Org, archived["OrganizationId"].AsString);
        // The archive keeps the organization, and the removed admin_ role is recorded as
        // companyadmin.
        Assert.Contains("companyadmin", archived["Roles"].AsBsonArray.Select(x => x.AsString));
    }

    [Fact]
    public async Task DeactivateUser_refuses_an_unknown_user()
    {
        var (status, body) = await Send("DeactivateUserCommand", new { UserId = "unknown" });

        // The refusal still returns 200, with IsValid false and an error on UserId.
        Assert.Equal(200, status);
        Assert.False((bool)body["Errors"]["IsValid"]);
        Assert.Contains(body["Errors"]["Errors"], e => (string)e["PropertyName"] == "UserId");
    }
}
