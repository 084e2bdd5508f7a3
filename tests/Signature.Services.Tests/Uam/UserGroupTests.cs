/*
 * Runs the user-group commands end to end. CreateGroup sends the create command with
 * IsCheckClicked set and returns the new ItemId. GroupsOf reads the group ids a person holds in
 * EmbededInfo, found by Email. Because membership lives on the person documents, each test checks
 * both the UserGroups document and those arrays.
 */
using MongoDB.Bson;
using Xunit;

namespace Signature.Services.Tests.Uam;

[Collection("service")]
public class UserGroupTests : UamBase
{
    public UserGroupTests(ServiceFixture service) : base(service) { }

    private async Task<string> CreateGroup(string name, params string[] emails)
    {
        var (_, body) = await Send("CreateUserGroupCommand", new { Name = name, IsCheckClicked = true, Emails = emails });
        return (string)body["ItemId"];
    }

    private async Task<BsonArray> GroupsOf(string email) => (await One("Persons", "Email", email))["EmbededInfo"].AsBsonArray;

    [Fact]
    public async Task CreateUserGroup_stores_the_group_with_its_members_and_the_queries_show_it()
    {
        await SeedUser("g1@127.0.0.1", "user_" + Org);
        await SeedUser("g2@127.0.0.1", "user_" + Org);

        var groupId = await CreateGroup("Sales", "g1@127.0.0.1");

        Assert.Equal(UserId, (await One("UserGroups", "_id", groupId))["CreatedBy"].AsString);
        Assert.Equal(new BsonArray { groupId }, await GroupsOf("g1@127.0.0.1"));
        // A person never added to a group has no EmbededInfo field at all, so this checks that the
        // field is absent instead of calling GroupsOf, which would fail on it.
        Assert.False((await One("Persons", "Email", "g2@127.0.0.1")).Contains("EmbededInfo"));
        var (_, body) = await Send("GetUserGroupsCommand", new { });
        Assert.Equal("Sales", (string)Assert.Single(body["Groups"])["Name"]);
        (_, body) = await Send("GetUserGroupDetailsCommand", new { ItemId = groupId });
        Assert.Equal("g1@127.0.0.1", (string)Assert.Single(body["Users"])["Email"]);
    }

    [Fact]
    public async Task UpdateUserGroup_renames_it_and_moves_its_members()
    {
        await SeedUser("u1@127.0.0.1", "admin_" + Org);
        await SeedUser("u2@127.0.0.1", "user_" + Org);
        var groupId = await CreateGroup("Old", "u1@127.0.0.1");

        // One command renames the group and moves members: the group id is added to EmailsToAdd
        // persons and pulled from EmailsToRemove persons, which leaves an empty array rather than
        // no field.
        var (status, _) = await Send("UpdateUserGroupCommand", new { ItemId = groupId, Name = "New", EmailsToAdd = new[] { "u2@127.0.0.1" }, EmailsToRemove = new[] { "u1@127.0.0.1" } });

        Assert.Equal(200, status);
        Assert.Equal("New", (await One("UserGroups", "_id", groupId))["Name"].AsString);
        Assert.Empty(await GroupsOf("u1@127.0.0.1"));
        Assert.Equal(new BsonArray { groupId }, await GroupsOf("u2@127.0.0.1"));
    }

    [Fact]
    public async Task DeleteUserGroup_removes_the_group_and_its_memberships()
    {
        await SeedUser("d1@127.0.0.1", "user_" + Org);
        var groupId = await CreateGroup("Gone", "d1@127.0.0.1");

        await Send("DeleteUserGroupCommand", new { ItemId = groupId });

        Assert.Null(await One("UserGroups", "_id", groupId));
        Assert.Empty(await GroupsOf("d1@127.0.0.1"));
        // After deletion the details query reports the missing group as ExternalError text
        // containing its id.
        var (_, body) = await Send("GetUserGroupDetailsCommand", new { ItemId = groupId });
        Assert.Equal("No User Group found with ID - " + groupId, (string)body["ExternalError"]);
    }
}
