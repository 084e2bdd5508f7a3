/*
 * Drives the account-deletion commands through the gateway on top of UamBase, which supplies the
 * tenant, organization, admin caller and helpers that seed users and read single documents. Tests
 * write state straight into the tenant database (users, deletion requests, a config flag, leads),
 * send a command, then check the reply's error list and the stored documents. The longest test
 * follows the whole lifecycle: a request is filed, the user is disabled and tagged, a second
 * request is refused, and cancelling restores the user.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Uam;

[Collection("service")]
public class AccountDeletionTests : UamBase
{
    public AccountDeletionTests(ServiceFixture service) : base(service) { }

    [Fact]
    public async Task DeleteAccount_is_refused_for_an_admin_and_while_deletion_is_not_enabled()
    {
        // The "admin_" role makes the target an admin, and no MicroservicesConfigs document is
        // seeded, so deletion is not enabled; both errors are expected in the same reply.
        var admin = await SeedUser("admin-del@127.0.0.1", "admin_" + Org);
        var (_, body) = await Send("DeleteAccountCommand", new { UserId = admin });
        var errors = body["Errors"]["Errors"].Select(e => (string)e["ErrorMessage"]).ToList();
        Assert.Contains("Deletion user should exist and not be an admin", errors);
        Assert.Contains("User deletion is not enabled", errors);
        // Refusal must leave no request stored for the target.
        Assert.Equal(0, await Coll("AccountDeletionRequests").CountDocumentsAsync(new BsonDocument("TargetUser", admin)));
    }

    [Fact]
    public async Task DeleteAccount_by_a_global_admin_is_not_refused_for_a_user_with_a_role()
    {
        var id = await SeedUser("global-del@127.0.0.1", "user_" + Org);
        // Passes its own context with the globaladmin role in place of the base class's admin
        // caller.
        var (_, body) = await Service.Send("commands", "DeleteAccountCommand", new { UserId = id }, new { TenantId = Tenant, UserId, OrganizationId = Org, Roles = new[] { "globaladmin" } });
        var errors = body["Errors"]["Errors"].Select(e => (string)e["ErrorMessage"]).ToList();
        Assert.DoesNotContain("Deletion user should exist and not be an admin", errors);
    }

    [Fact]
    public async Task DeleteAccount_files_a_request_disables_the_user_and_CancelAccountDeletion_takes_it_back()
    {
        var id = await SeedUser("del@127.0.0.1", "user_" + Org);
        // Turns on permanent deletion for the tenant, which the refused cases lack.
        await Coll("MicroservicesConfigs").InsertOneAsync(new BsonDocument { { "_id", Guid.NewGuid().ToString() }, { "IsAllowedToDeleteUserPermanently", true } });
        // A tag set beforehand shows that deletion appends its marker and that cancelling removes
        // only that marker.
        await Coll("Users").UpdateOneAsync(new BsonDocument("_id", id), new BsonDocument("$set", new BsonDocument("Tags", new BsonArray { "x" })));

        var (status, body) = await Send("DeleteAccountCommand", new { UserId = id });

        Assert.Equal(200, status);
        var requestId = (string)body["DeletionRequestId"];
        var request = await One("AccountDeletionRequests", "_id", requestId);
        Assert.Equal("Requested", request["Status"].AsString);
        Assert.Equal(id, request["TargetUser"].AsString);
        var disabled = await One("Users", "_id", id);
        Assert.False(disabled["Active"].AsBoolean);
        // The marker is appended after the existing tag.
        Assert.Equal(new BsonArray { "x", "marked_scheduled_deletion" }, disabled["Tags"]);
        (_, body) = await Send("DeleteAccountCommand", new { UserId = id });
        // A pending request makes a repeat refusal, with the error under the "Exists" property.
        Assert.Contains(body["Errors"]["Errors"], e => (string)e["PropertyName"] == "Exists");

        (status, body) = await Send("CancelAccountDeletionCommand", new { UserId = id });

        Assert.Equal(requestId, (string)body["DeletionRequestId"]);
        Assert.Equal("Cancelled", (await One("AccountDeletionRequests", "_id", requestId))["Status"].AsString);
        var user = await One("Users", "_id", id);
        Assert.True(user["Active"].AsBoolean);
        Assert.Equal(new BsonArray { "x" }, user["Tags"]);
    }

    [Fact]
    public async Task CancelAccountDeletion_refuses_without_a_pending_request_and_after_the_deletion_time()
    {
        // A random user has no pending request, so the first error names UserId.
        var (_, body) = await Send("CancelAccountDeletionCommand", new { UserId = Guid.NewGuid().ToString() });
        Assert.Equal("UserId", (string)body["Errors"]["Errors"][0]["PropertyName"]);

        var id = Guid.NewGuid().ToString();
        // The request's DeletionTime is a minute past, so cancelling is refused with InvalidTime.
        await Coll("AccountDeletionRequests").InsertOneAsync(new BsonDocument { { "_id", Guid.NewGuid().ToString() }, { "TargetUser", id }, { "Status", "Requested" }, { "DeletionTime", DateTime.UtcNow.AddMinutes(-1) } });
        (_, body) = await Send("CancelAccountDeletionCommand", new { UserId = id });
        Assert.Equal("InvalidTime", (string)body["Errors"]["Errors"][0]["PropertyName"]);
    }

    [Fact]
    public async Task DeleteAccountOffloaded_completes_a_due_request_and_deletes_the_users_lead()
    {
        var id = await SeedUser("off@127.0.0.1");
        var requestId = Guid.NewGuid().ToString();
        // Due a minute ago and still Requested, so the offloaded command may carry it out.
        await Coll("AccountDeletionRequests").InsertOneAsync(new BsonDocument { { "_id", requestId }, { "TargetUser", id }, { "Status", "Requested" }, { "OrganizationId", Org }, { "DeletionTime", DateTime.UtcNow.AddMinutes(-1) } });
        var leadId = Guid.NewGuid().ToString();
        // The lead shares the user's email and organization; the test expects it gone afterwards.
        await Coll("ArcLeads").InsertOneAsync(new BsonDocument { { "_id", leadId }, { "Email", "off@127.0.0.1" }, { "OrganizationId", Org } });

        var (status, body) = await Send("DeleteAccountOffloadedCommand", new { UserId = id, DeletionRequestId = requestId });

        Assert.Equal(200, status);
        // The reply body is a bare JSON boolean, not an object.
        Assert.True((bool)body);
        Assert.Equal("Completed", (await One("AccountDeletionRequests", "_id", requestId))["Status"].AsString);
        Assert.Null(await One("ArcLeads", "_id", leadId));
        (_, body) = await Send("DeleteAccountOffloadedCommand", new { UserId = id, DeletionRequestId = requestId });
        // Run again on the now Completed request, the command returns false.
        Assert.False((bool)body);
    }
}
