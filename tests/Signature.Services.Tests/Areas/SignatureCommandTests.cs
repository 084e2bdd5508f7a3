/*
 * Sends signature-area commands through the shared fixture and checks their bodies. Refusals
 * arrive inside a 200 response as error lists, not as failing statuses. The Saml test reads the
 * stored value back through IKeyStore resolved from the fixture's services. The CcwFairParticipate
 * test inspects the fixture's PlatformServicesLog for the outgoing platform calls.
 */
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Signature.Services.Tests.Areas;

[Collection("service")]
public class SignatureCommandTests
{
    private readonly ServiceFixture _fx;
    public SignatureCommandTests(ServiceFixture fx) => _fx = fx;

    [Fact]
    public async Task GetNotification_returns_the_callers_notification_or_an_ItemId_error()
    {
        var ctx = new AreaContext(_fx);
        // n2 is in the same organization but belongs to another user, so only ownership separates
        // the two items.
        ctx.Seed("ArcNotifications",
            new { _id = "n1", UserId = ctx.UserId, OrganizationId = ctx.OrgId, MarkAsRead = false, CreatedTime = DateTime.UtcNow },
            new { _id = "n2", UserId = "someone-else", OrganizationId = ctx.OrgId, MarkAsRead = false, CreatedTime = DateTime.UtcNow });

        var (status, body) = await _fx.Send("commands", "GetNotificationCommand", new { ItemId = "n1" }, ctx.Security);
        var (_, other) = await _fx.Send("commands", "GetNotificationCommand", new { ItemId = "n2" }, ctx.Security);

        Assert.Equal(200, status);
        Assert.Equal("n1", (string)body["Notification"]["ItemId"]);
        Assert.Empty(body["Errors"]["Errors"]);
        // For another user's item the Notification is null, and the error is keyed on the ItemId
        // property.
        Assert.Null(other["Notification"].ToObject<object>());
        Assert.Equal("ItemId", (string)other["Errors"]["Errors"][0]["PropertyName"]);
        Assert.Equal("Item not found", (string)other["Errors"]["Errors"][0]["ErrorMessage"]);
    }

    [Fact]
    public async Task Saml_stores_the_response_under_the_returned_key()
    {
        var (status, body) = await _fx.Send("commands", "SamlCommand", new { SAMLRespose = "<saml>x</saml>" }, new AreaContext(_fx).Security);

        Assert.Equal(200, status);
        // The body is a bare string key, which must parse as a GUID.
        var key = (string)body;
        Assert.True(Guid.TryParse(key, out _));
        // Reading the key store directly proves that the value sits under exactly the returned
        // key.
        Assert.Equal("<saml>x</saml>", await _fx.Services.GetRequiredService<IKeyStore>().GetValueAsync(key));
    }

    [Fact]
    public async Task CcwFairParticipate_clones_the_template_and_refuses_other_languages()
    {
        var ctx = new AreaContext(_fx);
        // fr-FR is refused, because only en-US and de-DE are accepted.
        var (_, bad) = await _fx.Send("commands", "CcwFairParticipateCommand", new { Name = "Ana Lopez", Email = "ana@example.com", Language = "fr-FR" }, ctx.Security);
        // The accepted call uses de-DE, and the log check below expects the ccw-contract-de-DE
        // template to be cloned, so the language selects the template.
        var (status, body) = await _fx.Send("commands", "CcwFairParticipateCommand", new { Name = "Ana Maria Lopez", Email = "ana@example.com", Phone = "1", Language = "de-DE" }, ctx.Security);

        Assert.Equal("Language should be `en-US` or `de-DE`", (string)bad["Errors"]["Errors"][0]["ErrorMessage"]);
        Assert.True(200 == status, body?.ToString());
        Assert.Empty(body["Errors"]["Errors"]);
        // A token request is expected first, followed by a CloneFiles call that names the
        // template.
        Assert.Contains("/v1/identity/token", _fx.PlatformServicesLog);
        Assert.Contains(_fx.PlatformServicesLog.Split('\n'), line => line.Contains("/StorageService/StorageCommand/CloneFiles") && line.Contains("ccw-contract-de-DE"));
    }

    [Fact]
    public async Task EsignatureOrgWiseStatistics_groups_the_documents_by_owner()
    {
        var ctx = new AreaContext(_fx);
        // The company document is keyed by the org id and supplies the organization email in the
        // statistics.
        ctx.Seed("ArcCompanys", new { _id = ctx.OrgId, Emails = new[] { new { Email = "org@example.com" } } });
        // d3 has the same owner but another organization, so a total of 2 proves the documents are
        // filtered by organization.
        ctx.Seed("Documents",
            new { _id = "d1", OrganizationId = ctx.OrgId, DocumentOwner = new { Email = "a@example.com" }, CreateDate = DateTime.UtcNow },
            new { _id = "d2", OrganizationId = ctx.OrgId, DocumentOwner = new { Email = "a@example.com" }, CreateDate = DateTime.UtcNow },
            new { _id = "d3", OrganizationId = "other", DocumentOwner = new { Email = "a@example.com" }, CreateDate = DateTime.UtcNow });

        var (_, body) = await _fx.Send("commands", "EsignatureOrgWiseStatisticsCommand", new { OrganizationId = ctx.OrgId }, ctx.Security);
        var (_, missing) = await _fx.Send("commands", "EsignatureOrgWiseStatisticsCommand", new { OrganizationId = "nope" }, ctx.Security);

        var stats = body["EsignatureOrgWiseStatistics"];
        Assert.Equal("org@example.com", (string)stats["Organization"]["Email"]);
        var owner = Assert.Single(stats["Documents"]);
        Assert.Equal("a@example.com", (string)owner["DocumentOwner"]);
        Assert.Equal(2, (int)owner["TotalContracts"]);
        // An unknown organization yields a flat Errors array of strings, unlike the nested
        // Errors.Errors shape of other commands.
        Assert.Equal("Organization not found", (string)missing["Errors"][0]);
    }
}
