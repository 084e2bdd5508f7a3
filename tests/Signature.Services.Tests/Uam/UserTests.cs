/*
 * Covers CreateUserCommand for a new email and for one already known. For a new user the service
 * calls the platform CreateUser endpoint, which shows up in Service.PlatformServicesLog. It then
 * writes the user, its organization membership and a role map tagged with the organization. For a
 * known email it appends the requested roles to those the user and person already hold, keeping
 * the old ones first.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Uam;

[Collection("service")]
public class UserTests : UamBase
{
    public UserTests(ServiceFixture service) : base(service) { }

    [Fact]
    public async Task CreateUser_has_UAM_create_the_user_then_joins_it_to_the_organization()
    {
        await Coll("ArcCompanys").InsertOneAsync(new BsonDocument { { "_id", Org }, { "Name", "Org" } });
        var id = Guid.NewGuid().ToString();

        var (status, body) = await Send("CreateUserCommand", new { ItemId = id, Email = "New.User@127.0.0.1", FirstName = "New", Roles = new[] { "companyadmin", "admin_" + Org }, PersonInfo = new { Salutation = "Ms" } });

        Assert.Equal(200, status);
        Assert.True((bool)body["Errors"]["IsValid"]);
        // The log holds the outgoing request body, so PersonInfo fields such as Salutation are
        // passed through to the platform.
        Assert.Contains("/UserAccessManagement/SecurityCommand/CreateUser {", Service.PlatformServicesLog);
        Assert.Contains("\"Salutation\":\"Ms\"", Service.PlatformServicesLog);
        var user = await One("Users", "_id", id);
        // UserName is stored as the lowercased email.
        Assert.Equal("new.user@127.0.0.1", user["UserName"].AsString);
        // esigexternal is added even though it was not among the requested roles.
        Assert.Contains("esigexternal", user["Roles"].AsBsonArray.Select(r => r.AsString));
        var membership = (await One("Persons", "CreatedBy", id))["OrganizationList"][0];
        Assert.Equal(Org, membership["OrganizationId"].AsString);
        Assert.Equal("companyadmin", membership["Role"].AsString);
        // SingleAsync fails on zero or several matches, so exactly one map must exist for this
        // user and role, tagged with the organization id.
        var adminMap = await Coll("UserRoleMaps").Find(new BsonDocument { { "UserId", id }, { "RoleName", "admin_" + Org } }).SingleAsync();
        Assert.Equal(new BsonArray { Org }, adminMap["Tags"]);
    }

    [Fact]
    public async Task CreateUser_of_an_existing_email_updates_its_roles_in_the_organization()
    {
        await Coll("ArcCompanys").InsertOneAsync(new BsonDocument { { "_id", Org }, { "Name", "Org" } });
        var id = await SeedUser("known@127.0.0.1", "appuser", "user_other");

        var (status, body) = await Send("CreateUserCommand", new { ItemId = id, Email = "known@127.0.0.1", Roles = new[] { "user_" + Org, "companyuser" }, PersonInfo = new { } });

        Assert.Equal(200, status);
        Assert.True((bool)body["Errors"]["IsValid"]);
        var expected = new BsonArray { "appuser", "user_other", "user_" + Org, "companyuser" };
        Assert.Equal(expected, (await One("Users", "_id", id))["Roles"]);
        Assert.Equal(expected, (await One("Persons", "CreatedBy", id))["Roles"]);
        var userMap = await Coll("UserRoleMaps").Find(new BsonDocument { { "UserId", id }, { "RoleName", "user_" + Org } }).SingleAsync();
        Assert.Contains(Org, userMap["Tags"].AsBsonArray.Select(x => x.AsString));
    }
}
