/*
 * Covers a group of lead, feature, licensing and subscription commands through JobTestBase's Send
 * and Coll helpers. Each test seeds only the documents the command reads, sends one or more
 * requests, then checks the reply and the changed documents. Several tests send a valid and an
 * invalid variant in turn to pin down both sides of a rule.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Jobs;

[Collection("service")]
public class LeadAndFeatureTests : JobTestBase
{
    public LeadAndFeatureTests(ServiceFixture service) : base(service) { }

    /// <summary>
    /// Builds an id filter for reading back a single seeded document.
    /// </summary>
    private static BsonDocument Doc(string id) => new BsonDocument("_id", id);

    [Fact]
    public async Task AddLabelToLeads_adds_the_tags_once_to_each_lead()
    {
        var leadId = Guid.NewGuid().ToString();
        // The lead already carries tag "a", so the request below tests that a tag is not added
        // twice.
        await Coll("ArcLeads").InsertOneAsync(new BsonDocument { { "_id", leadId }, { "MetaTags", new BsonArray { "a" } } });

        var (status, body) = await Send("AddLabelToLeadsCommand", new { LeadIds = new[] { leadId }, Tags = new[] { "a", "b" } });

        Assert.Equal(200, status);
        Assert.True((bool)body);
        // "a" stays once and "b" is appended after it, so existing tags keep their order and only
        // missing ones are added.
        Assert.Equal(new BsonArray { "a", "b" }, (await Coll("ArcLeads").Find(Doc(leadId)).SingleAsync())["MetaTags"]);
    }

    [Fact]
    public async Task ArcFeature_lists_the_features_of_the_type_and_app()
    {
        // Both features share the type but differ in app, so a correct result must filter on both
        // fields.
        await Coll("ArcFeatures").InsertManyAsync(new[]
        {
            new BsonDocument { { "_id", "f1" }, { "Type", "menu" }, { "AppName", "arc" } },
            new BsonDocument { { "_id", "f2" }, { "Type", "menu" }, { "AppName", "other" } },
        });

        var (status, body) = await Send("ArcFeatureCommand", new { Type = "menu", AppName = "arc" });

        Assert.Equal(200, status);
        Assert.Equal("f1", (string)Assert.Single(body)["ItemId"]);
    }

    [Fact]
    public async Task CheckDuplicateLead_finds_a_lead_of_the_organization_by_email()
    {
        await Coll("ArcLeads").InsertOneAsync(new BsonDocument { { "_id", Guid.NewGuid().ToString() }, { "OrganizationId", Org }, { "Emails", new BsonArray { new BsonDocument("Email", "dup@127.0.0.1") } } });

        // The stored email is lower case with no spaces, so a match for " Dup@…" shows the input
        // is trimmed and compared without regard to case.
        Assert.True((bool)(await Send("CheckDuplicateLeadCommand", new { Email = " Dup@127.0.0.1 ", Phone = "" })).Body);
        Assert.False((bool)(await Send("CheckDuplicateLeadCommand", new { Email = "new@127.0.0.1", Phone = "" })).Body);
        // With both email and phone empty the request is invalid, and the command answers false,
        // not an error status.
        Assert.False((bool)(await Send("CheckDuplicateLeadCommand", new { Email = "", Phone = "" })).Body); // invalid: neither given
    }

    [Fact]
    public async Task CheckTorveraDuplicateLead_falls_back_to_the_phone()
    {
        await Coll("TorveraLeads").InsertOneAsync(new BsonDocument { { "_id", Guid.NewGuid().ToString() }, { "PhoneNumbers", new BsonArray { new BsonDocument("Phone", "+4911") } } });

        // The email does not match, so the true result comes from the phone lookup, after the
        // leading space is trimmed.
        Assert.True((bool)(await Send("CheckTorveraDuplicateLeadCommand", new { Email = "none@127.0.0.1", Phone = " +4911" })).Body);
        Assert.False((bool)(await Send("CheckTorveraDuplicateLeadCommand", new { Email = "none@127.0.0.1", Phone = "+4912" })).Body);
    }

    [Fact]
    public async Task AlterLicensing_sets_the_flag_on_the_organizations_records_and_refuses_a_blank_organization()
    {
        // The licensing record starts disabled, so the true value read below was written by this
        // command.
        await Coll("ArcFeatureLicensings").InsertOneAsync(new BsonDocument { { "_id", Guid.NewGuid().ToString() }, { "OrganizationId", Org }, { "FeatureId", "f1" }, { "IsLicensingEnable", false } });

        var (status, body) = await Send("AlterLicensingCommand", new { OrganizationId = Org, FeatureId = "f1", IsLicensingEnable = true });

        Assert.Equal(200, status);
        Assert.True((bool)body["Success"]);
        Assert.True((await Coll("ArcFeatureLicensings").Find(new BsonDocument("OrganizationId", Org)).SingleAsync())["IsLicensingEnable"].AsBoolean);
        // A whitespace-only organization id counts as blank and gives Success false.
        Assert.False((bool)(await Send("AlterLicensingCommand", new { OrganizationId = " ", IsLicensingEnable = true })).Body["Success"]);
    }

    [Fact]
    public async Task AlterOrganizationSubscription_stores_the_licensing_and_grants_the_feature_role_to_admins()
    {
        var personId = Guid.NewGuid().ToString();
        // The feature's RoleName "sign" is the base of the role granted below, scoped as "sign_"
        // followed by the organization id.
        await Coll("ArcFeatures").InsertOneAsync(new BsonDocument { { "_id", Guid.NewGuid().ToString() }, { "FeatureId", "sub-f" }, { "RoleName", "sign" } });
        // This person is created by the caller and holds the organization's admin role, which is
        // what makes it receive the feature role.
        await Coll("Persons").InsertOneAsync(new BsonDocument { { "_id", personId }, { "CreatedBy", UserId }, { "Roles", new BsonArray { "admin_" + Org } }, { "OrganizationList", new BsonArray { new BsonDocument("OrganizationId", Org) } } });
        await Coll("Users").InsertOneAsync(new BsonDocument { { "_id", UserId }, { "Roles", new BsonArray { "admin_" + Org } } });
        var licensingId = Guid.NewGuid().ToString();

        var (status, body) = await Send("AlterOrganizationSubscriptionCommand", new { ArcFeatureLicensing = new[] { new { ItemId = licensingId, FeatureId = "sub-f", OrganizationId = Org, IsLicensed = true } } });

        Assert.Equal(200, status);
        Assert.True((bool)body["Success"]);
        Assert.True((await Coll("ArcFeatureLicensings").Find(Doc(licensingId)).SingleAsync())["IsLicensed"].AsBoolean);
        // Both the person and the caller's user record gain the scoped role, so the grant is
        // written to both collections.
        Assert.Contains("sign_" + Org, (await Coll("Persons").Find(Doc(personId)).SingleAsync())["Roles"].AsBsonArray);
        Assert.Contains("sign_" + Org, (await Coll("Users").Find(Doc(UserId)).SingleAsync())["Roles"].AsBsonArray);
    }

    [Fact]
    public async Task DocumentSignatureCompletedEvent_is_not_supported_here()
    {
        var (status, body) = await Send("DocumentSignatureCompletedEvent", new { });
        // This event name returns status 500 with a plain text body that contains "not supported".
        Assert.Equal(500, status);
        Assert.Contains("not supported", (string)body);
    }
}
