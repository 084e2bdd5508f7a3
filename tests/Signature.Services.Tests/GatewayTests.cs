using System.Reflection;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Signature.Services.Tests;

[Collection("service")]
public class GatewayTests
{
    private readonly ServiceFixture _service;

    public GatewayTests(ServiceFixture service) => _service = service;

    public static IEnumerable<object[]> HandlerInterfaces() =>
        typeof(Program).Assembly.GetTypes()
            .Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition)
            .SelectMany(t => t.GetInterfaces())
            .Where(i => i.IsGenericType && new[] { typeof(ICommandHandler<,>), typeof(IQueryHandler<,>), typeof(IEventHandler<,>) }.Contains(i.GetGenericTypeDefinition()))
            .Distinct()
            .Select(i => new object[] { i.GetGenericArguments()[0].Name, i });

    [Theory]
    [MemberData(nameof(HandlerInterfaces))]
    public void Every_handler_resolves_from_the_container(string messageName, Type handlerInterface)
    {
        using var scope = _service.Services.CreateScope();
        Assert.NotNull(scope.ServiceProvider.GetRequiredService(handlerInterface));
        Assert.False(string.IsNullOrEmpty(messageName));
    }
}
