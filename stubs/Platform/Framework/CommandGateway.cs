// Stand-in for the maker's framework library (DalsalixBlocks.Genesis.Framework): the host's command gateway in place of the message bus consumer.
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace DalsalixBlocks.Genesis.Framework.Infrastructure;

public static class CommandGatewayExtensions
{
    /// <summary>
    /// POST /commands/{TypeName}, /queries/{TypeName}, /events/{TypeName}: the JSON body becomes the type of that simple name
    /// among the assemblies' types, goes to its registered handler's HandleAsync, and the result is written back as JSON.
    /// </summary>
    public static void MapCommandGateway(this WebApplication app, params Assembly[] assemblies)
    {
        var types = assemblies.Distinct().SelectMany(a => a.GetTypes()).ToList();
        // Messages of the maker's libraries handled here (e.g. EntityShareCommand) are found through the handlers' interfaces.
        types.AddRange(types.SelectMany(t => t.GetInterfaces()).Where(i => i.IsGenericType).Select(i => i.GetGenericArguments()[0]).Distinct().Except(types).ToList());
        Map(app, "commands", typeof(ICommandHandler<,>), types);
        Map(app, "queries", typeof(IQueryHandler<,>), types);
        Map(app, "events", typeof(IEventHandler<,>), types);
    }

    private static void Map(WebApplication app, string route, Type openGeneric, List<Type> types)
    {
        app.MapPost("/" + route + "/{typeName}", async (HttpContext context, string typeName) =>
        {
            var registry = context.RequestServices.GetService<HandlerRegistry>();
            var handlerInterface = types.Where(t => t.Name == typeName).Select(t => registry?.Find(openGeneric, t)).FirstOrDefault(i => i != null);
            if (handlerInterface == null)
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                await context.Response.WriteAsync("Unknown " + route + " type: " + typeName);
                return;
            }
            try
            {
                var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
                var message = HandlerRegistry.Receive(body, handlerInterface.GetGenericArguments()[0]);
                // The bus consumer checks the message's validation attributes before its handler runs.
                var invalid = new List<ValidationResult>();
                if (message != null && !Validator.TryValidateObject(message, new ValidationContext(message), invalid, true))
                {
                    context.Response.StatusCode = StatusCodes.Status400BadRequest;
                    context.Response.ContentType = "application/json";
                    await context.Response.WriteAsync(JsonConvert.SerializeObject(invalid.Select(r => new { r.MemberNames, r.ErrorMessage })));
                    return;
                }
                var result = await HandlerRegistry.InvokeAsync(context.RequestServices, handlerInterface, message);
                context.Response.ContentType = "application/json";
                await context.Response.WriteAsync(JsonConvert.SerializeObject(result));
            }
            catch (Exception e)
            {
                context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                await context.Response.WriteAsync(e.Message);
            }
        });
    }
}
