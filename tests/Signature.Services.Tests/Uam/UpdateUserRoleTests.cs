/*
 * Checks that UpdateUserRoleCommand switches the user's role for the caller's organization between
 * admin_ and user_ and adds companyadmin or companyuser to match. The same change is mirrored in
 * the person's roles and organization entry, while plain roles and roles of other organizations
 * stay in place and in order.
 */
using MongoDB.Bson;
using Xunit;

namespace Signature.Services.Tests.Uam;

[Collection("service")]
public class UpdateUserRoleTests : UamBase
{
    public UpdateUserRoleTests(ServiceFixture service) : base(service) { }

    [Theory]
    [InlineData(true, "companyadmin")]
    [InlineData(false, "companyuser")]
    public async Task UpdateUserRole_makes_the_user_admin_or_plain_user_of_the_callers_organization(bool isAdmin, string orgRole)
    {
        // The seed starts with the opposite Org role, so each case has a role to replace.
        var id = await SeedUser("role@127.0.0.1", "appuser", "admin_other", isAdmin ? "user_" + Org : "admin_" + Org);

        var (status, body) = await Send("UpdateUserRoleCommand", new { UserId = id, IsAdmin = isAdmin });

        Assert.Equal(200, status);
        Assert.True((bool)body["Errors"]["IsValid"]);
        // Untouched roles come first, then companyadmin or companyuser, then the new Org role; the
        // old Org role is gone.
        var expected = isAdmin ? new BsonArray { "appuser", "admin_other", "companyadmin", "admin_" + Org } : new BsonArray { "appuser", "admin_other", "companyuser", "user_" + Org };
        Assert.Equal(expected, (await One("Users", "_id", id))["Roles"]);
        var person = await One("Persons", "CreatedBy", id);
        Assert.Equal(expected, person["Roles"]);
        Assert.Equal(orgRole, person["OrganizationList"][0]["Role"].AsString);
    }

    [Fact]
    public async Task UpdateUserRole_refuses_an_unknown_user()
    {
        var (_, body) = await Send("UpdateUserRoleCommand", new { UserId = "unknown", IsAdmin = true });

        Assert.False((bool)body["Errors"]["IsValid"]);
        Assert.Contains(body["Errors"]["Errors"], e => (string)e["ErrorMessage"] == "User not found or your are not allowed to change");
    }
}
