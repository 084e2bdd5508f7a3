/*
 * Sends user commands as the Seed caller and checks the Persons, Users and UserRoleMaps
 * collections. Updating a seeded user adds the caller's organization to the person's list and
 * creates role maps for it. Creating or updating with an empty organization id is refused.
 */
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Signature;

[Collection("service")]
public class UserTests
{
    private readonly ServiceFixture _service;

    public UserTests(ServiceFixture service) => _service = service;

    [Fact]
    public async Task UpdateUser_puts_the_user_into_the_callers_organization()
    {
        var seed = new Seed(_service);
        var (userId, _) = seed.User("ann@acme.test", "appuser");
        // The email is sent in mixed case while the seeded user holds it in lower case, and the
        // update is still expected to succeed.
        var roles = new[] { "companyuser", $"user_{seed.Org}" };
        var (status, body) = await _service.Send("commands", "UpdateUserCommand", new { UserId = userId, Email = "Ann@Acme.test", Roles = roles }, seed.Context());
        Assert.Equal(200, status);
        Assert.Empty(body["Errors"]["Errors"]);

        var person = seed.Of<Person>().Find(x => x.CreatedBy == userId).Single();
        var org = Assert.Single(person.OrganizationList);
        // The organization's name comes from the company the Seed constructor stored, and the new
        // entry is the default organization with companyuser as its role.
        Assert.Equal((seed.Org, "Acme", "companyuser", true), (org.OrganizationId, org.OrganizationName, org.Role, org.IsDefaultOrganization));
        Assert.Contains($"user_{seed.Org}", seed.Of<User>().Find(x => x.ItemId == userId).Single().Roles);
        var maps = seed.Of<UserRoleMap>().Find(x => x.UserId == userId).ToList();
        Assert.Contains(maps, x => x.RoleName == $"user_{seed.Org}" && x.Tags.Contains(seed.Org));
        // Besides the user_ map tagged with the organization, an admin_ map for the same
        // organization is expected.
        Assert.Contains(maps, x => x.RoleName == $"admin_{seed.Org}");
    }

    [Fact]
    public async Task CreateUser_and_UpdateUser_refuse_a_caller_without_organization()
    {
        var seed = new Seed(_service);
        // Context with an empty string yields an empty OrganizationId, which both commands refuse
        // with their own message.
        var (_, body) = await _service.Send("commands", "CreateUserCommand", new { ItemId = Guid.NewGuid().ToString(), Email = "x@acme.test", Roles = new[] { "companyuser" }, PersonInfo = new { } }, seed.Context(""));
        Assert.Equal("Without organizationId you are not allowed to create user.", (string)body["Errors"]["Errors"][0]["ErrorMessage"]);
        (_, body) = await _service.Send("commands", "UpdateUserCommand", new { UserId = Guid.NewGuid().ToString(), Email = "x@acme.test", Roles = new[] { "companyuser" } }, seed.Context(""));
        Assert.Equal("Without organizationId you are not allowed to update user.", (string)body["Errors"]["Errors"][0]["ErrorMessage"]);
    }

}
