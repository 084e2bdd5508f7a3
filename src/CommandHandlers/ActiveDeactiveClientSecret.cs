/*
 * Passes a command that activates or deactivates a client secret to the request repository and
 * returns the repository's response unchanged, after logging the handler type, method name, local
 * time and the serialized command.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Uam.Driver;
using System.Reflection;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers;

public class ActiveDeactiveClientSecret : ICommandHandler<ActiveDeactiveClientSecretCommand, ActiveDeactiveClientSecretResponse>
{
    private readonly IUamServiceClient _uamServiceClient;
    private readonly ILogger<ActiveDeactiveClientSecret> _logger;
    private readonly IRequestRepository _requestRepository;
    private readonly ISecurityContextProvider _securityContextProvider;

    public ActiveDeactiveClientSecret(IUamServiceClient uamServiceClient, ILogger<ActiveDeactiveClientSecret> logger, IRequestRepository requestRepository, ISecurityContextProvider securityContextProvider)
    {
        _uamServiceClient = uamServiceClient;
        _logger = logger;
        _requestRepository = requestRepository;
        _securityContextProvider = securityContextProvider;
    }

    /// <summary>
    /// Only HandleAsync is supported; the synchronous entry point always throws.
    /// </summary>
    public ActiveDeactiveClientSecretResponse Handle( ActiveDeactiveClientSecretCommand command)
    {
        throw new NotSupportedException();
    }

    public async Task<ActiveDeactiveClientSecretResponse> HandleAsync(ActiveDeactiveClientSecretCommand command)
    {
        // The command is serialized in full into this log line, so every field it carries is
        // written to the logs.
        _logger.LogInformation($"{MethodBase.GetCurrentMethod()!.DeclaringType!.FullName} - {MethodBase.GetCurrentMethod()!.Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");

        // No validation runs here; the repository receives the command exactly as passed in.
        var result = await _requestRepository.ActiveDeactiveClientSecret(command);
        return result;
      


    }
}
