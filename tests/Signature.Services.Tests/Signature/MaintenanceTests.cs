/*
 * Exercises the maintenance switch and the incident check, both called without a Seed security
 * context. Activation is authorised by the MaintenanceApiKey read from the service's
 * configuration. CheckMaintenanceStatusQuery then reports the resulting Live flag and note. The
 * incident check reads exception traces from a MongoDB database named after a fresh tenant id and
 * reports only those inside the minutes window that are not acknowledged.
 */
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Driver;
using Xunit;

namespace Signature.Services.Tests.Signature;

[Collection("service")]
public class MaintenanceTests
{
    private readonly ServiceFixture _service;

    public MaintenanceTests(ServiceFixture service) => _service = service;

    [Fact]
    public async Task ActivateMaintenance_with_the_key_takes_the_site_down_and_back_up()
    {
        var key = _service.Services.GetRequiredService<IConfiguration>()["MaintenanceApiKey"];
        var (status, body) = await _service.Send("commands", "ActivateMaintenanceCommand", new { Activate = true, Note = "Upgrade tonight", ApiKey = key });
        Assert.Equal(200, status);
        Assert.Empty(body["Errors"]["Errors"]);
        (_, body) = await _service.Send("queries", "CheckMaintenanceStatusQuery", new { });
        Assert.False((bool)body["Live"]);
        Assert.Equal("Upgrade tonight", (string)body["Note"]);

        // Turning maintenance off restores Live and replaces the note with the fixed active text;
        // the refusal theory also expects Live to be true.
        await _service.Send("commands", "ActivateMaintenanceCommand", new { Activate = false, ApiKey = key });
        (_, body) = await _service.Send("queries", "CheckMaintenanceStatusQuery", new { });
        Assert.True((bool)body["Live"]);
        Assert.Equal("Site is active", (string)body["Note"]);
    }

    /// <summary>
    /// In the first case a wrong key is refused with InvalidApiKey. In the second, the null key is
    /// replaced by the configured one, so only the empty note is wrong and InvalidNote is reported.
    /// In neither case does the site go down.
    /// </summary>
    [Theory]
    [InlineData("wrong-key", "Note", "InvalidApiKey")]
    [InlineData(null, "", "InvalidNote")]
    public async Task ActivateMaintenance_refuses_a_wrong_key_or_a_missing_note(string apiKey, string note, string error)
    {
        apiKey ??= _service.Services.GetRequiredService<IConfiguration>()["MaintenanceApiKey"];
        var (status, body) = await _service.Send("commands", "ActivateMaintenanceCommand", new { Activate = true, Note = note, ApiKey = apiKey });
        Assert.Equal(200, status);
        Assert.Equal(error, (string)body["Errors"]["Errors"][0]["PropertyName"]);
        (_, body) = await _service.Send("queries", "CheckMaintenanceStatusQuery", new { });
        Assert.True((bool)body["Live"]);
    }

    [Fact]
    public async Task IncidentCheck_reports_only_recent_unacknowledged_traces()
    {
        var tenant = "incident-" + Guid.NewGuid().ToString("N");
        var (_, body) = await _service.Send("queries", "IncidentCheckQuery", new { TenantId = tenant, Mins = 60 });
        Assert.False((bool)body["Failing"]);

        var traces = new MongoClient($"mongodb://127.0.0.1:{_service.Mongo.Port}").GetDatabase(tenant).GetCollection<SignatureExceptionTrace>("SignatureExceptionTraces");
        // Of these three traces only the first qualifies for the 60-minute window: the second is
        // 180 minutes old and the third is acknowledged.
        await traces.InsertManyAsync(new[]
        {
            new SignatureExceptionTrace { ItemId = "recent", Stacktrace = "at X", ExceptionMessage = "boom", DetectionTimeUTC = DateTime.UtcNow.AddMinutes(-5) },
            new SignatureExceptionTrace { ItemId = "old", Stacktrace = "at Y", ExceptionMessage = "old", DetectionTimeUTC = DateTime.UtcNow.AddHours(-3) },
            new SignatureExceptionTrace { ItemId = "seen", Stacktrace = "at Z", ExceptionMessage = "seen", DetectionTimeUTC = DateTime.UtcNow.AddMinutes(-5), Acknowledged = true },
        });
        (_, body) = await _service.Send("queries", "IncidentCheckQuery", new { TenantId = tenant, Mins = 60 });
        Assert.True((bool)body["Failing"]);
        var trace = Assert.Single(body["Traces"]);
        // The response renames ItemId to TraceId and ExceptionMessage to ErrorMessage.
        Assert.Equal("recent", (string)trace["TraceId"]);
        Assert.Equal("boom", (string)trace["ErrorMessage"]);
    }
}
