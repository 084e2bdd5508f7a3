using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MongoServer;
using Xunit;

namespace Signature.Services.Tests;

/// <summary>
/// The service as Program builds it, against MongoServer started in process and the
/// platform-services stand-in started as a child process, both on free ports.
/// </summary>
public sealed class ServiceFixture : WebApplicationFactory<Program>
{
    public MongoWireServer Mongo { get; } = new MongoWireServer();

    private readonly Process _platformServices;
    private readonly Process _notifier;
    private readonly StringBuilder _platformServicesLog = new();

    /// <summary>The platform-services stand-in's log so far: one line a request, "METHOD path body".</summary>
    public string PlatformServicesLog { get { lock (_platformServicesLog) return _platformServicesLog.ToString(); } }

    public string PlatformServicesUrl { get; }

    private readonly StringBuilder _serviceLog = new();

    /// <summary>The service's own log so far, one line an entry: it shows the messages sent to other services' queues.</summary>
    public string ServiceLog { get { lock (_serviceLog) return _serviceLog.ToString(); } }

    public ServiceFixture()
    {
        Mongo.Start(0);
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        PlatformServicesUrl = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        // Built beside the tests: in the project's own bin/ folder, or under the same artifacts path.
        var dll = new[]
        {
            Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/PlatformServices/bin/Debug/net10.0/PlatformServices.dll"),
            Path.Combine(AppContext.BaseDirectory, "../../PlatformServices/debug/PlatformServices.dll"),
        }.First(File.Exists);
        _platformServices = StartPlatformServices(dll, $"--urls {PlatformServicesUrl} --MongoDb:ConnectionString mongodb://127.0.0.1:{Mongo.Port}");
        // The notifier's callers keep only the host of its address, so it answers on port 80 too, as in run.sh.
        _notifier = StartPlatformServices(dll, "--urls http://127.0.0.1:80");
    }

    private Process StartPlatformServices(string dll, string arguments)
    {
        var process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" {arguments}")
        {
            RedirectStandardOutput = true,
            UseShellExecute = false,
        })!;
        var started = new TaskCompletionSource();
        process.OutputDataReceived += (_, e) =>
        {
            if (e.Data == null) return;
            lock (_platformServicesLog) _platformServicesLog.AppendLine(e.Data);
            if (e.Data.Contains("Application started")) started.TrySetResult();
        };
        process.BeginOutputReadLine();
        started.Task.Wait(TimeSpan.FromSeconds(30));
        return process;
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder) =>
        builder.ConfigureLogging(logging => logging.AddProvider(new LogCapture(_serviceLog))).ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(new Dictionary<string, string>
        {
            ["MongoDb:ConnectionString"] = $"mongodb://127.0.0.1:{Mongo.Port}",
            ["Microservice_Base_Url"] = PlatformServicesUrl,
            ["MsIdentity"] = PlatformServicesUrl + "/",
            ["UamUrl"] = PlatformServicesUrl + "/",
            ["ArcService"] = PlatformServicesUrl,
            ["WorkflowBaseUrl"] = PlatformServicesUrl,
            ["PriveTecBaseUrl"] = PlatformServicesUrl,
            ["MailServiceBaseUrl"] = PlatformServicesUrl,
            ["UserAccessManagementServiceBaseUri"] = PlatformServicesUrl,
            ["ApiConfiguration:LeadServiceUrl"] = PlatformServicesUrl + "/api/lead-service/Contacts",
        }));

    /// <summary>POSTs the body to the gateway: kind is commands, queries or events.</summary>
    public async Task<(int Status, JToken Body)> Send(string kind, string typeName, object body, object securityContext = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, $"/{kind}/{typeName}")
        {
            Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"),
        };
        if (securityContext != null)
            request.Headers.Add("X-Security-Context", JsonConvert.SerializeObject(securityContext));
        var response = await CreateClient().SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        try { return ((int)response.StatusCode, string.IsNullOrEmpty(text) ? null : JToken.Parse(text)); }
        catch (JsonReaderException) { return ((int)response.StatusCode, new JValue(text)); }
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        Mongo.Dispose();
        if (!_platformServices.HasExited) _platformServices.Kill(true);
        if (!_notifier.HasExited) _notifier.Kill(true);
    }
}

/// <summary>Keeps every log entry of the service in the fixture's log.</summary>
sealed class LogCapture(StringBuilder log) : ILoggerProvider, ILogger
{
    public ILogger CreateLogger(string categoryName) => this;
    public IDisposable BeginScope<TState>(TState state) => null;
    public bool IsEnabled(LogLevel logLevel) => true;
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
    {
        lock (log) log.AppendLine(formatter(state, exception));
    }
    public void Dispose() { }
}

[CollectionDefinition("service")]
public class ServiceCollection : ICollectionFixture<ServiceFixture> { }
