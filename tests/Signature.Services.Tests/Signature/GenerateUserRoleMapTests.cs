/*
 * Tests the command that rebuilds a user's person record, roles and role maps from the roles the
 * user already holds. seed.User creates a user and a person with the given roles. The command then
 * keeps one person per email, sets that person's organization entry, limits the user's roles and
 * writes role maps. Both tests find a UserDratatiaInsurance record tracking the run.
 */
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Signature;

[Collection("service")]
public class GenerateUserRoleMapTests
{
    private readonly ServiceFixture _service;

    public GenerateUserRoleMapTests(ServiceFixture service) => _service = service;

    [Fact]
    public async Task GenerateUserRoleMap_repairs_person_user_and_role_maps_from_the_users_roles()
    {
        var seed = new Seed(_service);
        // A user holding appuser and the admin role named after the organization.
        var (userId, personId) = seed.User("cy@acme.test", "appuser", $"admin_{seed.Org}");
        // A second person with the same email, created a day later by someone else.
        var duplicate = new Person { ItemId = Guid.NewGuid().ToString(), Email = "cy@acme.test", CreatedBy = "nobody", CreateDate = DateTime.UtcNow.AddDays(1), OrganizationList = new(), Roles = new string[0] };
        seed.Of<Person>().InsertOne(duplicate);

        var (status, body) = await _service.Send("commands", "GenerateUserRoleMapCommand", new { Email = "cy@acme.test" }, seed.Context());
        Assert.Equal(200, status);
        Assert.True((bool)body);
        var person = seed.Of<Person>().Find(x => x.Email == "cy@acme.test").Single();
        // The first person keeps the email, and the later duplicate is moved to PersonBackups.
        Assert.Equal(personId, person.ItemId);
        // The admin role yields one default organization entry with the companyadmin role.
        Assert.Equal((seed.Org, "companyadmin", true), (person.OrganizationList.Single().OrganizationId, person.OrganizationList.Single().Role, person.OrganizationList.Single().IsDefaultOrganization));
        Assert.Equal(duplicate.ItemId, seed.Of<Person>("PersonBackups").Find(_ => true).Single().ItemId);
        // Superset passes only if every role the user now holds is one of these six.
        Assert.Superset(new HashSet<string> { "companyadmin", "companyuser", "appuser", "anonymous", "esigexternal", $"admin_{seed.Org}" }, seed.Of<User>().Find(x => x.ItemId == userId).Single().Roles.ToHashSet());
        var maps = seed.Of<UserRoleMap>().Find(x => x.UserId == userId).ToList();
        // The admin and companyadmin maps are tagged with the organization, while the user_ map
        // has no tags.
        Assert.Equal(new[] { seed.Org }, maps.Single(x => x.RoleName == $"admin_{seed.Org}").Tags);
        Assert.Empty(maps.Single(x => x.RoleName == $"user_{seed.Org}").Tags);
        Assert.Equal(new[] { seed.Org }, maps.Single(x => x.RoleName == "companyadmin").Tags);
        // The last tracking entry shows that the process ran to the end.
        Assert.Contains("Process End", seed.Of<UserDratatiaInsurance>().Find(x => x.Email == "cy@acme.test").Single().ProcessTrackingInHandler.Last());
    }

    /// <summary>
    /// With false there is no user with this email. With true there is a user whose only roles are
    /// appuser and prospectiveuser.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task GenerateUserRoleMap_leaves_an_unknown_email_or_a_bare_prospective_user_alone(bool prospective)
    {
        var seed = new Seed(_service);
        if (prospective) seed.User("dee@acme.test", "appuser", "prospectiveuser");
        var (_, body) = await _service.Send("commands", "GenerateUserRoleMapCommand", new { Email = "dee@acme.test" }, seed.Context());
        // Nothing is built in either case, yet a tracking record is still written for the email.
        Assert.False((bool)body);
        Assert.Single(seed.Of<UserDratatiaInsurance>().Find(x => x.Email == "dee@acme.test").ToList());
        Assert.Empty(seed.Of<UserRoleMap>().Find(_ => true).ToList());
    }
}
