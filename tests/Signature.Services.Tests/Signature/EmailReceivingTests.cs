/*
 * Sends a received mail to EmailReceivingCommand and checks two things: the conversation is stored
 * on the lead of a known recipient, and a login link naming the sender is requested from the
 * platform services. Tenant seeds the configuration with the inbox address, the sending person and
 * one lead. Each test uses a new sender id, so the platform-services log, which is shared across
 * tests, can be searched for that sender alone.
 */
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Signature;

[Collection("service")]
public class EmailReceivingTests
{
    private readonly ServiceFixture _service;

    public EmailReceivingTests(ServiceFixture service) => _service = service;

    /// <summary>
    /// The recipients differ in case from the seeded inbox and lead emails, and the copy recipient
    /// matches nothing that is seeded.
    /// </summary>
    private static object Mail(string from) => new { From = from, To = new[] { "Inbox@acme.test", "Known@acme.test" }, Cc = new[] { "stranger@acme.test" }, Subject = "Offer", BodyText = "Hello" };

    private static Seed Tenant(ServiceFixture service, string sender)
    {
        var seed = new Seed(service);
        // Seeds the configuration that holds the inbox address along with the link and shortener
        // templates.
        seed.Of<ArcConfiguration>().InsertOne(new ArcConfiguration { ItemId = "c", ArcEmail = "inbox@acme.test", ClickOnceSignInUriTemplate = "http://app/{0}/{1}", UrlShortnerServiceUriWithVersion = "http://s/v1", EmailTemplateName = "Unknown" });
        seed.Of<Person>().InsertOne(new Person { ItemId = sender, Email = sender + "@acme.test", Language = "en-US" });
        // The lead's stored email matches the mail's second recipient only if case is ignored.
        seed.Of<BsonDocument>("ArcLeads").InsertOne(new BsonDocument { { "_id", "lead-" + sender }, { "OrganizationId", seed.Org }, { "Emails", new BsonArray { new BsonDocument("Email", "known@acme.test") } } });
        return seed;
    }

    [Fact]
    public async Task EmailReceiving_saves_the_conversation_on_known_leads_and_sends_a_login_link_for_the_others()
    {
        var sender = Guid.NewGuid().ToString();
        var seed = Tenant(_service, sender);
        var (status, body) = await _service.Send("commands", "EmailReceivingCommand", Mail(sender + "@acme.test"), seed.Context());
        Assert.Equal(200, status);
        Assert.True((bool)body);
        // Coversations, named as stored, gains exactly one entry carrying the mail's subject and
        // sender.
        var conversation = seed.Of<BsonDocument>("ArcLeads").Find(_ => true).Single()["Coversations"].AsBsonArray.Single();
        Assert.Equal(("Offer", sender + "@acme.test"), (conversation["Subject"].AsString, conversation["From"].AsString));
        // A CreateLogInLink request mentioning this sender's id must appear in the
        // platform-services log.
        Assert.Contains(_service.PlatformServicesLog.Split('\n'), l => l.Contains("/UserAccessManagement/SecurityCommand/CreateLogInLink") && l.Contains(sender));
    }

    [Fact]
    public async Task EmailReceiving_from_a_caller_without_organization_saves_nothing()
    {
        var sender = Guid.NewGuid().ToString();
        var seed = Tenant(_service, sender);
        // With an empty argument to Context, the command still reports true but stores nothing and
        // sends nothing.
        var (_, body) = await _service.Send("commands", "EmailReceivingCommand", Mail(sender + "@acme.test"), seed.Context(""));
        Assert.True((bool)body);
        // The lead has no Coversations field at all, not even an empty one.
        Assert.False(seed.Of<BsonDocument>("ArcLeads").Find(_ => true).Single().Contains("Coversations"));
        Assert.DoesNotContain(sender, _service.PlatformServicesLog);
    }
}
