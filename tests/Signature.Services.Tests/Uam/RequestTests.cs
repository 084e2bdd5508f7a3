/*
 * Checks three handlers against documents inserted by hand: share details of a lead, deletion of a
 * client credential, and the lead listing filtered by read rights. Inserting through Coll lets
 * each test control exactly which ids, roles and organizations appear before Send runs the command
 * and the JSON body is inspected. GetShareDetails draws on several collections at once. It uses
 * the lead's share fields, the ArcCompanys name of each shared organization, and Persons for
 * display names. It also reads the timeline entry whose EventDescription is JSON text naming who
 * shared.
 */
using MongoDB.Bson;
using Newtonsoft.Json;
using Xunit;

namespace Signature.Services.Tests.Uam;

[Collection("service")]
public class RequestTests : UamBase
{
    public RequestTests(ServiceFixture service) : base(service) { }

    [Fact]
    public async Task GetShareDetails_reports_the_shared_organizations_and_users_with_who_shared()
    {
        string entity = Guid.NewGuid().ToString(), org2 = Guid.NewGuid().ToString(), reader = Guid.NewGuid().ToString(), sharer = Guid.NewGuid().ToString();
        await Coll("ArcCompanys").InsertOneAsync(new BsonDocument { { "_id", org2 }, { "Name", "Org Two" } });
        // Each person has _id and CreatedBy set to the same id, so the name resolves whichever of
        // the two fields the handler looks the person up by.
        await Coll("Persons").InsertManyAsync(new[] { new BsonDocument { { "_id", sharer }, { "CreatedBy", sharer }, { "FirstName", "Sam" }, { "LastName", "Sharer" } }, new BsonDocument { { "_id", reader }, { "CreatedBy", reader }, { "FirstName", "Ada" }, { "LastName", "Reader" } } });
        await Coll("ArcLeads").InsertOneAsync(new BsonDocument
        {
            { "_id", entity }, { "CreatedBy", UserId }, { "SharedOrganizationIds", new BsonArray { org2 } },
            { "RolesAllowedToRead", new BsonArray { "admin_" + org2 } }, { "IdsAllowedToRead", new BsonArray { reader, UserId } }, { "IdsAllowedToUpdate", new BsonArray { reader } },
        });
        // EventDescription is stored as serialized JSON text under the literal key Shared
        // Organizations; the sharer of the admin role is taken from the timeline's CreatedBy,
        // giving Sam Sharer.
        var shared = new Dictionary<string, object> { ["Shared Organizations"] = new[] { new { OrganizationId = org2, Roles = new[] { "admin" }, UserIds = new[] { reader } } } };
        await Coll("ArcLeadTimeLines").InsertOneAsync(new BsonDocument { { "_id", Guid.NewGuid().ToString() }, { "EntityId", entity }, { "CreatedBy", sharer }, { "EventDescription", JsonConvert.SerializeObject(shared) } });

        var (_, body) = await Send("GetShareDetailsCommand", new { EntityId = entity, EntityName = "ArcLead", TimelineEntityName = "ArcLeadTimeLine" });

        var org = Assert.Single(body["OrganizationsShareInfo"]);
        Assert.Equal("Org Two", (string)org["OrganizationName"]);
        Assert.Equal("admin", (string)org["ReadRoles"][0]["Name"]);
        Assert.Equal("Sam Sharer", (string)org["ReadRoles"][0]["SharedUser"]["SharedUserName"]);
        var user = Assert.Single(body["UsersShareInfo"]);
        Assert.Equal("Ada Reader", (string)user["UserName"]);
        Assert.Equal(org2, (string)user["OrganizationId"]);
        Assert.Equal(new[] { "read", "write" }, user["Roles"].Select(r => (string)r["Name"]));
    }

    [Fact]
    public async Task GetShareDetails_refuses_an_empty_entity_id_and_reports_a_missing_or_unshared_entity()
    {
        var (_, body) = await Send("GetShareDetailsCommand", new { EntityId = "", EntityName = "ArcLead" });
        // An empty EntityId is a validation error listed under Errors; the next two cases pass
        // validation and are answered as ExternalError text instead.
        Assert.Equal("EntityId", (string)Assert.Single(body["Errors"]["Errors"])["PropertyName"]);

        (_, body) = await Send("GetShareDetailsCommand", new { EntityId = "missing", EntityName = "ArcLead" });
        Assert.StartsWith("No entity found of type ArcLead", (string)body["ExternalError"]);

        var entity = Guid.NewGuid().ToString();
        // This lead exists but has no share fields at all, so it counts as not shared rather than
        // missing.
        await Coll("ArcLeads").InsertOneAsync(new BsonDocument { { "_id", entity }, { "CreatedBy", UserId } });
        (_, body) = await Send("GetShareDetailsCommand", new { EntityId = entity, EntityName = "ArcLead" });
        Assert.EndsWith("has not been shared with anyone yet!", (string)body["ExternalError"]);
    }

    [Fact]
    public async Task DeleteSecret_deletes_the_client_credential_and_asks_for_an_id()
    {
        var clientId = Guid.NewGuid().ToString();
        await Coll("ClientCredentials").InsertOneAsync(new BsonDocument { { "_id", clientId }, { "OrganizationId", Org } });

        var (status, body) = await Send("DeleteSecretCommand", new { Id = clientId });

        Assert.Equal(200, status);
        Assert.True((bool)body["Success"]);
        Assert.Null(await One("ClientCredentials", "_id", clientId));
        (_, body) = await Send("DeleteSecretCommand", new { Id = "" });
        Assert.Equal("ClientId can't be empty", (string)body["Message"]);
    }
    [Fact]
    public async Task GetLeads_lists_the_readable_leads_of_the_organization_and_marks_the_shareable_ones()
    {
        // Builds a lead with only the fields the listing filters on; BlacklistedBy always holds
        // Org and other, so the single-element assertion at the end shows the listing keeps only
        // the caller's organization.
        BsonDocument Lead(string name, string org, BsonArray readIds, BsonArray readRoles, BsonArray updateIds) => new()
        {
            { "_id", Guid.NewGuid().ToString() }, { "MirrorFirstName", name }, { "OrganizationId", org }, { "IdsAllowedToRead", readIds }, { "RolesAllowedToRead", readRoles },
            { "IdsAllowedToUpdate", updateIds }, { "RolesAllowedToUpdate", new BsonArray() }, { "BlacklistedBy", new BsonArray { Org, "other" } },
        };
        // Bea is readable through the caller's admin role, Al through the caller's own id and is
        // also updatable by it, Cy only through a role the caller lacks, and Di belongs to another
        // organization, so exactly Al and Bea are expected.
        await Coll("ArcLeads").InsertManyAsync(new[]
        {
            Lead("Bea", Org, new BsonArray(), new BsonArray { "admin" }, new BsonArray()),
            Lead("Al", Org, new BsonArray { UserId }, new BsonArray(), new BsonArray { UserId }),
            Lead("Cy", Org, new BsonArray(), new BsonArray { "nobody" }, new BsonArray()),
            Lead("Di", "other", new BsonArray { UserId }, new BsonArray(), new BsonArray()),
        });

        var (_, body) = await Send("GetLeadsCommand", new { });

        Assert.Equal(2, (long)body["TotalCount"]);
        // The assertion fixes Al before Bea, so the order of results is part of what is tested.
        Assert.Equal(new[] { "Al", "Bea" }, body["Leads"].Select(l => (string)l["MirrorFirstName"]));
        // Only Al names the caller in IdsAllowedToUpdate, and only Al is marked shareable.
        Assert.Equal(new[] { true, false }, body["Leads"].Select(l => (bool)l["IsShareAble"]));
        Assert.Equal(Org, (string)Assert.Single(body["Leads"][0]["BlacklistedBy"]));
    }
}
