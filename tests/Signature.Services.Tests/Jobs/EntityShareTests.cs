/*
 * Tests the entity share command against a lead record and against two kinds of invalid request.
 * The success case checks how organization ids, scoped roles and user ids are written onto the
 * record. The failure cases check the validation error for an empty entity name and the permission
 * error for an organization that has no share rule.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Jobs;

[Collection("service")]
public class EntityShareTests : JobTestBase
{
    public EntityShareTests(ServiceFixture service) : base(service) { }

    [Fact]
    public async Task EntityShare_adds_the_roles_users_and_organization_to_the_record()
    {
        var leadId = Guid.NewGuid().ToString();
        await Coll("ArcLeads").InsertOneAsync(new BsonDocument { { "_id", leadId }, { "FirstName", "A" } });

        var (status, body) = await Send("EntityShareCommand", new
        {
            EntityName = "ArcLead", ItemIds = new[] { leadId },
            OrganizationShareDetails = new[] { new { OrganizationId = Org, Roles = new[] { "user" }, UserIds = new[] { "u1" }, AllowEditPermission = true } }
        });

        // The response body is used as the failure message, so a failed share shows the service's
        // error text and not just the status.
        Assert.True(status == 200, body?.ToString());
        Assert.Equal(200, (int)body["HttpStatusCode"]);
        var lead = await Coll("ArcLeads").Find(new BsonDocument("_id", leadId)).SingleAsync();
        // The shared organization is also added to SharedOrganizationIds, separate from the role
        // lists.
        Assert.Equal(new BsonArray { Org }, lead["SharedOrganizationIds"]);
        // Each given role is scoped to its organization, for example "user" becomes "user_"
        // followed by the organization id.
        Assert.Equal(new BsonArray { "user_" + Org }, lead["RolesAllowedToRead"]);
        // AllowEditPermission is true, so the same scoped role goes into the update list and the
        // user ids go into IdsAllowedToUpdate.
        Assert.Equal(new BsonArray { "user_" + Org }, lead["RolesAllowedToUpdate"]);
        Assert.Equal(new BsonArray { "u1" }, lead["IdsAllowedToUpdate"]);
    }

    [Fact]
    public async Task EntityShare_refuses_an_empty_entity_name_and_an_organization_without_a_share_rule()
    {
        // A freshly generated organization id has no share rule, so both requests below fail even
        // though they look well formed.
        var details = new[] { new { OrganizationId = Guid.NewGuid().ToString(), Roles = new[] { "user" } } };

        var (_, body) = await Send("EntityShareCommand", new { EntityName = "", ItemIds = new[] { "x" }, OrganizationShareDetails = details });
        // Errors is nested twice: the outer object wraps a list of entries, each with a
        // PropertyName and an ErrorMessage.
        Assert.Contains(body["Errors"]["Errors"], e => (string)e["PropertyName"] == "EntityName");

        (_, body) = await Send("EntityShareCommand", new { EntityName = "ArcLead", ItemIds = new[] { "x" }, OrganizationShareDetails = details });
        Assert.Equal("Do not have permission to share with all provided organizations.", (string)body["Errors"]["Errors"][0]["ErrorMessage"]);
    }
}
