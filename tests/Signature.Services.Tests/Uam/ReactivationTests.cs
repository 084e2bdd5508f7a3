/*
 * Exercises the deactivate and reactivate commands of the user service against the tenant
 * database. Each test seeds a user and its person through SeedUser and sends commands through
 * Send. It then reads Users, Persons and ArcDeactivatedUsers back through One to check what was
 * stored. The reactivation tests depend on DeactivateUserCommand having written an archive
 * document first, because the reactivate commands take that archive's _id and not the user id.
 */
using MongoDB.Bson;
using Xunit;

namespace Signature.Services.Tests.Uam;

[Collection("service")]
public class ReactivationTests : UamBase
{
    public ReactivationTests(ServiceFixture service) : base(service) { }

    [Fact]
    public async Task DeactivateUserWithOrgId_deactivates_in_that_organization_and_the_lists_show_it()
    {
        var id = await SeedUser("r1@127.0.0.1", "user_" + Org);

        // ItemId here is the user's own id; the org-scoped deactivation must clear Users.Active
        // and show the user in both the deactivated list and the organization's inactive list.
        var (status, _) = await Send("DeactivateUserWithOrgIdCommand", new { ItemId = id, OrganizationId = Org });

        Assert.Equal(200, status);
        Assert.False((await One("Users", "_id", id))["Active"].AsBoolean);
        var (_, body) = await Send("GetDeactivateUsersCommand", new { });
        Assert.Equal(1, (long)body["TotalCount"]);
        Assert.Equal(id, (string)body["Users"][0]["UserId"]);
        (_, body) = await Send("GetUsersForSuperByOrgIdCommand", new { OrganizationId = Org, IsActive = false });
        Assert.Equal(id, (string)Assert.Single(body["Users"])["UserId"]);
    }

    [Fact]
    public async Task GetUsersForSuperByOrgId_lists_the_active_members_of_the_organization()
    {
        var id = await SeedUser("r2@127.0.0.1", "admin_" + Org);
        // SeedUser still puts Org in this person's OrganizationList, so the only difference from
        // the first user is the role admin_other; the TotalCount of 1 shows that role keeps it
        // out.
        await SeedUser("other@127.0.0.1", "admin_other");

        var (_, body) = await Send("GetUsersForSuperByOrgIdCommand", new { OrganizationId = Org, IsActive = true });

        Assert.Equal(1, (long)body["TotalCount"]);
        Assert.Equal(id, (string)body["Users"][0]["ItemId"]);
    }

    [Fact]
    public async Task ReactivateUserWithOrgId_gives_back_the_roles_and_organization_and_drops_the_archive()
    {
        var id = await SeedUser("r3@127.0.0.1", "user_" + Org, "appuser");
        await Send("DeactivateUserCommand", new { UserId = id });
        // Deactivation archives the user, and the reactivate command is addressed by this archive
        // _id, not by the user id.
        var archiveId = (await One("ArcDeactivatedUsers", "UserId", id))["_id"].AsString;

        var (status, _) = await Send("ReactivateUserWithOrgIdCommand", new { ItemId = archiveId, OrganizationId = Org });

        Assert.Equal(200, status);
        var user = await One("Users", "_id", id);
        Assert.True(user["Active"].AsBoolean);
        Assert.Contains("user_" + Org, user["Roles"].AsBsonArray.Select(x => x.AsString));
        var person = await One("Persons", "CreatedBy", id);
        Assert.True(person["Active"].AsBoolean);
        Assert.Equal(Org, person["OrganizationList"][0]["OrganizationId"].AsString);
        // A successful reactivation deletes the archive document, so looking it up by its _id
        // returns null.
        Assert.Null(await One("ArcDeactivatedUsers", "_id", archiveId));
    }

    [Fact]
    public async Task ReactivateUser_refuses_an_unknown_archive_and_one_of_another_organization()
    {
        // An archive id that does not exist fails on ItemId; the hand-inserted archive below
        // exists but names another organization than Org, so it fails on Permission instead.
        var (_, body) = await Send("ReactivateUserCommand", new { ItemId = "missing" });
        Assert.Equal("ItemId", (string)body["Errors"]["Errors"][0]["PropertyName"]);

        var archiveId = Guid.NewGuid().ToString();
        await Coll("ArcDeactivatedUsers").InsertOneAsync(new BsonDocument { { "_id", archiveId }, { "UserId", "u" }, { "OrganizationId", "another" } });
        (_, body) = await Send("ReactivateUserCommand", new { ItemId = archiveId });
        Assert.Equal("Permission", (string)body["Errors"]["Errors"][0]["PropertyName"]);
    }
}
