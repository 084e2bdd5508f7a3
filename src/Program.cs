/*
 * Builds the web host with platform and service registrations, maps the command gateway, then runs
 * until shutdown.
 */
using Dalsalix.Blocks.Business.Signature.Services.Utilities;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddBlocksPlatform(builder.Configuration);
builder.Services.RegisterAllServices();
var app = builder.Build();
app.MapCommandGateway();
app.Run();

public partial class Program { }
