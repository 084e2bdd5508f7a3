/*
 * Moves seeded users from Org to another organization with ChangeUsersOrganizationCommand, then
 * checks their roles in Users and their membership in Persons. A role suffixed with the old
 * organization id is renamed to the new one. When the user is already in the new organization, the
 * old role and membership are only dropped.
 */
using MongoDB.Bson;
using Xunit;

namespace Signature.Services.Tests.Uam;

[Collection("service")]
public class ChangeUsersOrganizationTests : UamBase
{
    public ChangeUsersOrganizationTests(ServiceFixture service) : base(service) { }

    [Fact]
    public async Task ChangeUsersOrganization_moves_roles_and_membership_to_the_new_organization()
    {
        var newOrg = Guid.NewGuid().ToString();
        await Coll("ArcCompanys").InsertOneAsync(new BsonDocument { { "_id", newOrg }, { "Name", "New Co" } });
        var id = await SeedUser("move@127.0.0.1", "admin_" + Org, "appuser");

        var (status, body) = await Send("ChangeUsersOrganizationCommand", new { Payload = new[] { new { Email = "move@127.0.0.1", OldOrgId = Org, NewOrgId = newOrg } } });

        Assert.Equal(200, status);
        Assert.True((bool)body);
        // admin_ with the old id becomes admin_ with the new id in the same position, and roles
        // without the id stay as they are.
        Assert.Equal(new BsonArray { "admin_" + newOrg, "appuser" }, (await One("Users", "_id", id))["Roles"]);
        var membership = (await One("Persons", "CreatedBy", id))["OrganizationList"][0];
        Assert.Equal(newOrg, membership["OrganizationId"].AsString);
        // The membership also takes the new company's name from ArcCompanys.
        Assert.Equal("New Co", membership["OrganizationName"].AsString);
    }

    [Fact]
    public async Task ChangeUsersOrganization_only_drops_the_old_organization_when_the_user_is_already_in_the_new_one()
    {
        var id = await SeedUser("both@127.0.0.1", "user_" + Org, "user_org2");
        await Coll("Persons").UpdateOneAsync(new BsonDocument("CreatedBy", id), new BsonDocument("$push", new BsonDocument("OrganizationList", new BsonDocument("OrganizationId", "org2"))));

        await Send("ChangeUsersOrganizationCommand", new { Payload = new[] { new { Email = "both@127.0.0.1", OldOrgId = Org, NewOrgId = "org2" } } });

        // user_ of Org is removed rather than renamed, leaving only user_org2, and org2 is the
        // single membership left.
        Assert.Equal(new BsonArray { "user_org2" }, (await One("Users", "_id", id))["Roles"]);
        Assert.Equal("org2", Assert.Single((await One("Persons", "CreatedBy", id))["OrganizationList"].AsBsonArray)["OrganizationId"].AsString);
    }
}
