/*
 * Checks that deleting contacts moves the chosen lead documents from ArcLeads into
 * ArcLeadsDeleted, that undoing brings the chosen ones back, and that an empty id list changes
 * nothing. Each test seeds its own leads and sends the commands with that seed's security context.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Signature;

[Collection("service")]
public class ContactTests
{
    private readonly ServiceFixture _service;

    public ContactTests(ServiceFixture service) => _service = service;

    [Fact]
    public async Task DeleteContacts_moves_the_leads_aside_and_UndoDeleteContacts_brings_them_back()
    {
        var seed = new Seed(_service);
        var leads = seed.Of<BsonDocument>("ArcLeads");
        leads.InsertMany(new[] { "l1", "l2", "l3" }.Select(id => new BsonDocument { { "_id", id }, { "Email", id + "@acme.test" } }));
        var ids = new[] { "l1", "l2" };

        // Deleting l1 and l2 leaves only l3 in ArcLeads and puts both removed documents in
        // ArcLeadsDeleted.
        var (status, body) = await _service.Send("commands", "DeleteContactsCommand", new { LeadIds = ids }, seed.Context());
        Assert.Equal(200, status);
        Assert.True((bool)body);
        Assert.Equal(new[] { "l3" }, leads.Find(_ => true).ToList().Select(x => x["_id"].AsString));
        Assert.Equal(2, seed.Of<BsonDocument>("ArcLeadsDeleted").CountDocuments(_ => true));

        (_, body) = await _service.Send("commands", "UndoDeleteContactsCommand", new { LeadIds = new[] { "l1" } }, seed.Context());
        Assert.True((bool)body);
        Assert.Equal(2, leads.CountDocuments(_ => true));
        Assert.Equal("l2", seed.Of<BsonDocument>("ArcLeadsDeleted").Find(_ => true).Single()["_id"].AsString);
    }

    [Fact]
    public async Task Delete_refuses_an_empty_list()
    {
        var seed = new Seed(_service);
        seed.Of<BsonDocument>("ArcLeads").InsertOne(new BsonDocument { { "_id", "l1" } });
        var (status, body) = await _service.Send("commands", "DeleteContactsCommand", new { LeadIds = Array.Empty<string>() }, seed.Context());
        Assert.Equal(200, status);
        // The gateway still answers 200. The false body is the refusal, and the lead stays where
        // it was.
        Assert.False((bool)body);
        Assert.Equal(1, seed.Of<BsonDocument>("ArcLeads").CountDocuments(_ => true));
    }
}
