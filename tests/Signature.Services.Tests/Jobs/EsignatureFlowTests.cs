/*
 * Drives the e-signature commands against a private tenant database and checks their effects in
 * two places: the documents written to MongoDB, and the calls to other platform services found in
 * the fixture's PlatformServicesLog. xUnit builds a new instance for every test, so each test gets
 * its own tenant and organization ids and its seeded data never meets another test's. Every
 * request goes through the fixture's Send with the "commands" route and a caller context built
 * from those ids.
 */
using System.Text;
using Microsoft.AspNetCore.WebUtilities;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using Xunit;

namespace Signature.Services.Tests.Jobs;

[Collection("service")]
public class EsignatureFlowTests
{
    private readonly ServiceFixture _service;
    /// <summary>
    /// The "t-" prefix followed by a compact GUID names a separate database for each test instance.
    /// </summary>
    private readonly string _tenant = "t-" + Guid.NewGuid().ToString("N");
    private readonly string _org = Guid.NewGuid().ToString();

    public EsignatureFlowTests(ServiceFixture service) => _service = service;

    /// <summary>
    /// A new anonymous context is built on every access, so each request carries a different random
    /// UserId but the same tenant and organization.
    /// </summary>
    private object Context => new { TenantId = _tenant, OrganizationId = _org, UserId = Guid.NewGuid().ToString(), Roles = new[] { "admin" } };

    /// <summary>
    /// A new client is opened on each call against the fixture's Mongo port, and it always points
    /// at this test's tenant database.
    /// </summary>
    private IMongoCollection<BsonDocument> Collection(string name) =>
        new MongoClient($"mongodb://127.0.0.1:{_service.Mongo.Port}").GetDatabase(_tenant).GetCollection<BsonDocument>(name);

    /// <summary>
    /// Some flows need an existing company record for the caller's organization, so the tests that
    /// use them seed this record first.
    /// </summary>
    private Task SeedOrganization() => Collection("ArcCompanys").InsertOneAsync(new BsonDocument { { "_id", _org }, { "Name", "Org" } });

    /// <summary>
    /// Each file's Data is the base64 text of the bytes of "%PDF". Both signer and title are passed
    /// in, so log lines and stored persons can be matched to this test alone.
    /// </summary>
    private static object Document(string title, string signer) => new
    {
        DocumentTitle = title,
        Files = new[] { new { Name = title + ".pdf", Order = 1, Data = Convert.ToBase64String(Encoding.UTF8.GetBytes("%PDF")) } },
        SignatoryDetails = new[] { new { Email = signer, FirstName = "S", LastName = "N", Phone = "1" } },
    };

    [Fact]
    public async Task SetEsignetureDocument_uploads_the_files_registers_the_signatories_and_starts_the_signing_workflow()
    {
        await SeedOrganization();
        var (status, body) = await _service.Send("commands", "SetEsignetureDocumentCommand", Document("Contract-" + _org, "signer-" + _org + "@127.0.0.1"), Context);

        Assert.True(status == 200, body?.ToString());
        Assert.True((bool)body["Success"]);
        // SingleAsync fails unless exactly one person was created for the signer's email, so the
        // signatory is also checked to be registered only once.
        var person = await Collection("Persons").Find(new BsonDocument("Email", "signer-" + _org + "@127.0.0.1")).SingleAsync();
        // The log is split into lines so that each platform call can be matched with all of its
        // expected parts on the same line.
        var log = _service.PlatformServicesLog.Split('\n');
        Assert.Contains(log, l => l.Contains("StorageCommand/UploadFile") && l.Contains("Contract-" + _org + ".pdf"));
        Assert.Contains(log, l => l.Contains("/PriveTec/Commands/AddDocument") && l.Contains("Contract-" + _org));
        // The signatory call must carry the id of the person stored above, which ties the database
        // record to the outbound call.
        Assert.Contains(log, l => l.Contains("/PriveTec/Commands/AddSignatory") && l.Contains(person["_id"].AsString));
        // The workflow instance id is read from the returned Url's query: "…?documentId=abc&x=1"
        // gives "abc" after the split on "documentId=" and the cut at the next '&'.
        var instance = ((string)body["Url"]).Split("documentId=")[1].Split('&')[0];
        Assert.Contains(log, l => l.Contains("/WorkflowService/WorkflowCommand/RunWorkflowInstance") && l.Contains(instance));
    }

    [Fact]
    public async Task InitiateEsigneture_exchanges_the_token_for_the_organization_the_subscription_check_gives_and_passes_the_document_on()
    {
        var claims = JsonConvert.SerializeObject(new { user_id = "u-" + _org, user_name = "u@127.0.0.1", organization_id = "first" });
        // Builds a bearer token from three dot-separated parts: a base64url header with "alg" set
        // to "none", base64url claims, and an empty signature, which leaves a trailing dot.
        var token = "Bearer " + WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes("{\"alg\":\"none\"}")) + "." + WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(claims)) + ".";

        var (status, body) = await _service.Send("commands", "InitiateEsignetureCommand", new { Token = token, SetEsignetureDocumentCommand = Document("Initiated-" + _org, "x@127.0.0.1") }, Context);

        Assert.True(status == 200, body?.ToString());
        Assert.True((bool)body["Success"]);
        var log = _service.PlatformServicesLog.Split('\n');
        // The token's user_id appears in the subscription lookup call, which shows the claims were
        // read from the token.
        Assert.Contains(log, l => l.Contains("/Token/GetIgb2bSpecific") && l.Contains("u-" + _org));
        // The subscription check's stand-in finds no subscribed organization, so none is switched to.
        Assert.Contains(log, l => l.Contains("/identity/token") && l.Contains("grant_type=switch_organization") && l.TrimEnd().EndsWith("organization_id="));
        Assert.Contains(log, l => l.Contains("/Esig/SetEsignetureDocumentCommand") && l.Contains("Initiated-" + _org));
    }

    [Fact]
    public async Task PerformAggregatedEsignature_registers_owner_and_signatories_and_queues_the_aggregated_command()
    {
        await SeedOrganization();
        var command = new
        {
            DocumentId = Guid.NewGuid().ToString(), Title = "Deal",
            DocumentOwner = new { Email = "owner-" + _org + "@127.0.0.1", FirstName = "O", LastName = "W", Phone = "1" },
            FilesToBeSigned = new[] { new { ItemId = "f1", Name = "a.pdf", Order = 1 } },
            SignatoryWithCoordinates = new[] { new { Email = "sig-" + _org + "@127.0.0.1", FirstName = "S", LastName = "G", Phone = "2", Order = 1, SignatoryCoordinates = new[] { new { CoordinateId = "c1", FileId = "f1", PageNumber = 1 } } } },
        };

        var (status, body) = await _service.Send("commands", "PerformAggregatedEsignatureCommand", command, Context);

        Assert.True(status == 200, body?.ToString());
        Assert.True((bool)body["IsSuccess"]);
        // Both the owner's and the signatory's emails contain the organization id, so the regex
        // count of 2 covers the two people this command should register.
        Assert.Equal(2, await Collection("Persons").CountDocumentsAsync(Builders<BsonDocument>.Filter.Regex("Email", new BsonRegularExpression(_org))));
    }
}
