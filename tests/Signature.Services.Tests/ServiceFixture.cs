using System.Net.Http.Headers;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MongoServer;
using Xunit;

namespace Signature.Services.Tests;

/// <summary>The service as Program builds it, against MongoServer started in process.</summary>
public sealed class ServiceFixture : WebApplicationFactory<Program>
{
    public MongoWireServer Mongo { get; } = new MongoWireServer();

    public ServiceFixture() => Mongo.Start(0);

    protected override void ConfigureWebHost(IWebHostBuilder builder) =>
        builder.ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(new Dictionary<string, string>
        {
            ["MongoDb:ConnectionString"] = $"mongodb://127.0.0.1:{Mongo.Port}",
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
    }
}

[CollectionDefinition("service")]
public class ServiceCollection : ICollectionFixture<ServiceFixture> { }
