using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
namespace Signature.Services.Tests.Uam;
[Collection("service")]
public class ScratchDebug : UamBase
{
    public ScratchDebug(ServiceFixture service) : base(service) { }
    [Fact]
    public async Task Scratch()
    {
        var id = await SeedUser("known@127.0.0.1", "appuser", "user_other");
        typeof(SecurityContextProvider).GetMethod("Use", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { new SecurityContext { TenantId = Tenant, OrganizationId = Org, UserId = UserId } });
        var json = System.Environment.GetEnvironmentVariable("SCRATCH_JSON").Replace("$ID", id).Replace("$ORG", Org);
        var iface = typeof(Program).Assembly.GetTypes().SelectMany(t => t.GetInterfaces()).First(i => i.IsGenericType && i.Name.StartsWith("ICommandHandler") && i.GetGenericArguments()[0].Name == System.Environment.GetEnvironmentVariable("SCRATCH_TYPE"));
        var msg = Newtonsoft.Json.JsonConvert.DeserializeObject(json, iface.GetGenericArguments()[0]);
        using var scope = Service.Services.CreateScope();
        var h = scope.ServiceProvider.GetRequiredService(iface);
        try { var t = (Task)iface.GetMethod("HandleAsync").Invoke(h, new[] { msg }); await t; }
        catch (Exception e) { throw new Exception(e.ToString()); }
    }
}
