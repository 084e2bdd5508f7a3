using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers;

/// <summary>
/// Logs the serialized command, then delegates to the repository, which does all the work.
/// </summary>
public class SizeUserRoleCommandHandler : ICommandHandler<SizeUserRoleCommand, SizeUserRoleResponse>
{
    private readonly IESingatureRepository _eSingatureRepository;
    private readonly ILogger<SizeUserRoleCommandHandler> _logger;
    private readonly ISecurityContextProvider _securityContextProvider;

    public SizeUserRoleCommandHandler(ISecurityContextProvider securityContextProvider, IESingatureRepository eSingatureRepository
        , ILogger<SizeUserRoleCommandHandler> logger)
    {
        _securityContextProvider = securityContextProvider;
        _eSingatureRepository = eSingatureRepository;
        _logger = logger;
    }

    public SizeUserRoleResponse Handle(SizeUserRoleCommand command)
    {
        throw new NotImplementedException();
    }

    public async Task<SizeUserRoleResponse> HandleAsync(SizeUserRoleCommand command)
    {
        _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
        // The repository result is returned as is; this handler does no checks of its own.
        return await _eSingatureRepository.SizeUserRole(command);
    }
}
