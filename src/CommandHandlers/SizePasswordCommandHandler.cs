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
/// Logs the serialized command and passes it unchanged to the repository.
/// </summary>
public class SizePasswordCommandHandler : ICommandHandler<SizePasswordCommand, SizePasswordResponse>
{
    private readonly ILogger<SizePasswordCommandHandler> _logger;
    private readonly IArcBusinessRepository _arcBusinessRepository;
    public SizePasswordCommandHandler(ILogger<SizePasswordCommandHandler> logger, IArcBusinessRepository arcBusinessRepository)
    {
        _logger = logger;
        _arcBusinessRepository = arcBusinessRepository;
    }
    public SizePasswordResponse Handle(SizePasswordCommand command)
    {
        throw new NotImplementedException();
    }

    public Task<SizePasswordResponse> HandleAsync(SizePasswordCommand command)
    {
        _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
        // The repository task is returned without awaiting, so this method adds no handling of its
        // result or failures.
        return _arcBusinessRepository.SizePassword(command);
    }
}
