/*
 * Exercises the link commands end to end: each test seeds documents straight into its own tenant
 * database in the fixture's MongoDB, posts a command through the shared gateway with an admin
 * security context, then checks the JSON reply and, where it matters, reads the stored documents
 * back. xUnit builds a new instance for every test, so each test gets fresh tenant, organization,
 * user, person and link ids and never sees another test's data.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Jobs;

/// <summary>
/// The "service" collection shares one ServiceFixture, with one service host, one MongoDB and the
/// platform-services processes, across its classes, and xUnit does not run those classes in
/// parallel.
/// </summary>
[Collection("service")]
public class UserLinkTests
{
    private readonly ServiceFixture _service;
    /// <summary>
    /// The tenant id is also the database name read by Collection, so the "t-" prefix and the
    /// hyphen-free "N" format make each test's database distinct.
    /// </summary>
    private readonly string _tenant = "t-" + Guid.NewGuid().ToString("N");
    private readonly string _org = Guid.NewGuid().ToString();
    private readonly string _userId = Guid.NewGuid().ToString();
    private readonly string _personId = Guid.NewGuid().ToString();
    private readonly string _linkId = Guid.NewGuid().ToString();

    public UserLinkTests(ServiceFixture service) => _service = service;

    /// <summary>
    /// Serialized into the X-Security-Context header; its TenantId makes the service work in the
    /// same database that Collection reads.
    /// </summary>
    private object Context => new { TenantId = _tenant, OrganizationId = _org, UserId = _userId, Roles = new[] { "admin" } };

    /// <summary>
    /// Opens a client on the fixture's MongoDB port, so tests read and write the tenant database
    /// directly.
    /// </summary>
    private IMongoCollection<BsonDocument> Collection(string name) =>
        new MongoClient($"mongodb://127.0.0.1:{_service.Mongo.Port}").GetDatabase(_tenant).GetCollection<BsonDocument>(name);

    /// <summary>
    /// Seeds a user with no roles, a person holding two roles with the organization as its default,
    /// a login link joining the two, and a connection with the user as parent and the person as
    /// child.
    /// </summary>
    private async Task SeedUserWithLink()
    {
        await Collection("Users").InsertOneAsync(new BsonDocument { { "_id", _userId }, { "UserName", "u@127.0.0.1" }, { "DisplayName", "U" }, { "Roles", new BsonArray() } });
        // These two roles are what the SizeUserRole tests expect to find on the user afterwards,
        // in this order.
        await Collection("Persons").InsertOneAsync(new BsonDocument { { "_id", _personId }, { "OrganizationId", _org }, { "Roles", new BsonArray { "appuser", "user_" + _org } },
            { "OrganizationList", new BsonArray { new BsonDocument { { "OrganizationId", _org }, { "IsDefaultOrganization", true } } } } });
        await Collection("LogInLinks").InsertOneAsync(new BsonDocument { { "_id", _linkId }, { "UserId", _userId }, { "PersonId", _personId } });
        await Collection("Connections").InsertOneAsync(new BsonDocument { { "_id", Guid.NewGuid().ToString() }, { "ParentEntityID", _userId }, { "ParentEntityName", "User" }, { "ChildEntityID", _personId } });
    }

    [Fact]
    public async Task SizePassword_accepts_a_link_whose_user_exists()
    {
        await SeedUserWithLink();
        // The status is checked before the body, so a failed call reports the reply text.
        var (status, body) = await _service.Send("commands", "SizePasswordCommand", new { LinkId = _linkId }, Context);
        Assert.True(status == 200, body?.ToString());
        Assert.True((bool)body["Sized"]);
    }

    [Fact]
    public async Task SizeUserRole_copies_the_persons_roles_to_the_user_and_rebuilds_its_role_maps()
    {
        await SeedUserWithLink();
        var (status, body) = await _service.Send("commands", "SizeUserRoleCommand", new { LinkId = _linkId }, Context);

        Assert.True(status == 200, body?.ToString());
        Assert.True((bool)body["Sized"]);
        var user = await Collection("Users").Find(new BsonDocument("_id", _userId)).SingleAsync();
        // Assert.Equal compares the sequences in order, so the user's roles must come out in the
        // person's order.
        Assert.Equal(new[] { "appuser", "user_" + _org }, user["Roles"].AsBsonArray.Select(r => r.AsString));
        var maps = await Collection("UserRoleMaps").Find(new BsonDocument("UserId", _userId)).ToListAsync();
        // At least one role map must name the organization role and carry the organization id
        // among its tags.
        Assert.Contains(maps, m => m["RoleName"] == "user_" + _org && m["Tags"].AsBsonArray.Contains(_org));
    }

    [Fact]
    public async Task SizeUserRole_completes_for_a_person_without_an_organization_list()
    {
        await SeedUserWithLink();
        // Sets OrganizationList to an explicit BSON null rather than removing it.
        await Collection("Persons").UpdateOneAsync(new BsonDocument("_id", _personId), new BsonDocument("$set", new BsonDocument("OrganizationList", BsonNull.Value)));
        var (status, body) = await _service.Send("commands", "SizeUserRoleCommand", new { LinkId = _linkId }, Context);

        Assert.True(status == 200, body?.ToString());
        Assert.True((bool)body["Sized"]);
        var user = await Collection("Users").Find(new BsonDocument("_id", _userId)).SingleAsync();
        Assert.Equal(new[] { "appuser", "user_" + _org }, user["Roles"].AsBsonArray.Select(r => r.AsString));
    }

    [Theory]
    [InlineData("SizePasswordCommand")]
    [InlineData("SizeUserRoleCommand")]
    public async Task Size_commands_refuse_an_unknown_link(string command)
    {
        // The random link id was never seeded; the refusal is expected in the body, not the HTTP
        // status.
        var (status, body) = await _service.Send("commands", command, new { LinkId = Guid.NewGuid().ToString() }, Context);
        Assert.True(status == 200, body?.ToString());
        Assert.False((bool)body["Sized"]);
        Assert.Equal("Error", (string)body["Info"]);
    }

    [Fact]
    public async Task UserOrgAvailablity_tells_a_user_already_in_the_organization_from_a_free_one()
    {
        await SeedUserWithLink();
        // The first reply's status is discarded; only its IsAvailable flag is checked.
        var (_, member) = await _service.Send("commands", "UserOrgAvailablityCommand", new { UserName = "u@127.0.0.1", OrganizationId = _org }, Context);
        var (status, other) = await _service.Send("commands", "UserOrgAvailablityCommand", new { UserName = "u@127.0.0.1", OrganizationId = "other" }, Context);

        Assert.True(status == 200, other?.ToString());
        Assert.False((bool)member["IsAvailable"]);
        Assert.True((bool)other["IsAvailable"]);
        // For another organization the pair counts as available, yet IsUserAvailable stays false
        // because the user name already exists, and the existing user's id comes back.
        Assert.Equal(_userId, (string)other["UserId"]);
        Assert.False((bool)other["IsUserAvailable"]);
    }

    [Fact]
    public async Task UserOrgAvailablity_reports_an_unknown_user_name_as_a_new_user()
    {
        // Nothing is seeded, so no user has this name in the tenant.
        var (status, body) = await _service.Send("commands", "UserOrgAvailablityCommand", new { UserName = "nobody@127.0.0.1", OrganizationId = _org }, Context);
        Assert.True(status == 200, body?.ToString());
        Assert.True((bool)body["IsUserAvailable"]);
        Assert.Equal("User Not Found", (string)body["Info"]);
    }
}
