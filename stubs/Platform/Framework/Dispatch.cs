// Stand-in for the maker's framework library (DalsalixBlocks.Genesis.Framework): handler registration and in-process dispatch, written from the callers in src/.
using System.Reflection;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace DalsalixBlocks.Genesis.Framework.Infrastructure
{
    /// <summary>The closed handler interfaces that RegisterCollection put in the container, by message type.</summary>
    internal class HandlerRegistry
    {
        private readonly List<Type> _handlerInterfaces = new();

        public void Add(Type closedInterface)
        {
            lock (_handlerInterfaces) _handlerInterfaces.Add(closedInterface);
        }

        public Type Find(Type openGeneric, Type messageType) => Find(openGeneric, t => t == messageType);

        /// <summary>The handler interface of the message type with this simple name, as the gateway is addressed.</summary>
        public Type Find(Type openGeneric, string messageTypeName) => Find(openGeneric, t => t.Name == messageTypeName);

        private Type Find(Type openGeneric, Func<Type, bool> messageType)
        {
            lock (_handlerInterfaces)
                return _handlerInterfaces.FirstOrDefault(i => i.GetGenericTypeDefinition() == openGeneric && messageType(i.GetGenericArguments()[0]));
        }

        private static readonly System.Text.Json.JsonSerializerOptions MessageOptions = new(System.Text.Json.JsonSerializerDefaults.Web)
        {
            Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() },
        };

        /// <summary>A message as the bus consumer reads it on receipt (System.Text.Json: untyped values arrive as JsonElement).</summary>
        public static object Receive(string json, Type messageType) => System.Text.Json.JsonSerializer.Deserialize(json, messageType, MessageOptions);

        /// <summary>Resolves the handler behind the closed interface and awaits its HandleAsync; returns the handler's result.</summary>
        public static async Task<object> InvokeAsync(IServiceProvider serviceProvider, Type closedInterface, object message)
        {
            var handler = serviceProvider.GetRequiredService(closedInterface);
            var task = (Task)closedInterface.GetMethod("HandleAsync")!.Invoke(handler, BindingFlags.DoNotWrapExceptions, null, new[] { message }, null);
            await task;
            return task.GetType().GetProperty("Result")!.GetValue(task);
        }
    }

    /// <summary>In-process dispatch of a command to its registered handler.</summary>
    public class CommandHandler
    {
        private readonly IServiceProvider _serviceProvider;

        public CommandHandler(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public Task<TResponse> SubmitAsync<TCommand, TResponse>(TCommand command)
            => _serviceProvider.GetRequiredService<ICommandHandler<TCommand, TResponse>>().HandleAsync(command);
    }
}

namespace DalsalixBlocks.Genesis.Framework.Worker.Infrastructure
{
    public static class HandlerCollectionExtensions
    {
        /// <summary>Registers (transient) every closed implementation of the open generic handler interface found in the assemblies.</summary>
        public static IServiceCollection RegisterCollection(this IServiceCollection services, Type openGeneric, params Assembly[] assemblies)
        {
            var registry = services.Select(d => d.ImplementationInstance).OfType<HandlerRegistry>().FirstOrDefault();
            if (registry == null) services.AddSingleton(registry = new HandlerRegistry());
            var types = assemblies.Distinct().SelectMany(a => a.GetTypes()).Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition);
            foreach (var type in types)
            foreach (var closed in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == openGeneric))
            {
                services.AddTransient(closed, type);
                registry.Add(closed);
            }
            return services;
        }
    }
}
