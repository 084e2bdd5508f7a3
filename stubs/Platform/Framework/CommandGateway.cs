// Stand-in for the maker's framework library (DalsalixBlocks.Genesis.Framework): the host's command gateway in place of the message bus consumer.
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace DalsalixBlocks.Genesis.Framework.Infrastructure;

public static class CommandGatewayExtensions
{
    /// <summary>
    /// POST /commands/{TypeName}, /queries/{TypeName}, /events/{TypeName}: the JSON body becomes the message type of that
    /// simple name among the registered handlers' (the service's own or the maker's, e.g. EntityShareCommand), goes to
    /// its handler's HandleAsync, and the result is written back as JSON. A message with an HttpRequest property gets the request.
    /// </summary>
    public static void MapCommandGateway(this WebApplication app)
    {
        Map(app, "commands", typeof(ICommandHandler<,>));
        Map(app, "queries", typeof(IQueryHandler<,>));
        Map(app, "events", typeof(IEventHandler<,>));
    }

    private static void Map(WebApplication app, string route, Type openGeneric)
    {
        app.MapPost("/" + route + "/{typeName}", async (HttpContext context, string typeName) =>
        {
            var handlerInterface = context.RequestServices.GetService<HandlerRegistry>()?.Find(openGeneric, typeName);
            if (handlerInterface == null)
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                await context.Response.WriteAsync("Unknown " + route + " type: " + typeName);
                return;
            }
            try
            {
                context.Request.EnableBuffering();
                var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
                context.Request.Body.Position = 0;
                var message = HandlerRegistry.Receive(body, handlerInterface.GetGenericArguments()[0]);
                // A message that carries the caller's HTTP request (SsoLoginCommand) is handed it, as the host's controller does.
                foreach (var property in message?.GetType().GetProperties().Where(p => p.PropertyType == typeof(HttpRequest)) ?? [])
                    property.SetValue(message, context.Request);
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
