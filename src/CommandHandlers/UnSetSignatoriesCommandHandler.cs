/*
 * Clears the signatories tied to a person. HandleAsync validates the command asynchronously and,
 * when validation fails, returns Success false without calling the repository. Otherwise it
 * returns the repository's boolean outcome as Success.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.TenDays;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator.TenDays;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System.Reflection;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers;
public class UnSetSignatoriesCommandHandler : ICommandHandler<UnSetSignatoriesCommand, UnSetSignatoriesRespose>
{
    private readonly UnSetSignatoriesValidator _unSetSignatoriesValidator;
    private readonly IArcBusinessRepository _arcBusinessRepository;
    private readonly ILogger<UnSetSignatoriesCommandHandler> _logger;

    public UnSetSignatoriesCommandHandler(UnSetSignatoriesValidator unSetSignatoriesValidator,
                                          IArcBusinessRepository arcBusinessRepository,
                                          ILogger<UnSetSignatoriesCommandHandler> logger)
    {
        _unSetSignatoriesValidator = unSetSignatoriesValidator;
        _arcBusinessRepository = arcBusinessRepository;
        _logger = logger;
    }
    /// <summary>
    /// The synchronous path always throws; use HandleAsync.
    /// </summary>
    public UnSetSignatoriesRespose Handle(UnSetSignatoriesCommand command)
    {
        throw new NotSupportedException();
    }

    public async Task<UnSetSignatoriesRespose> HandleAsync(UnSetSignatoriesCommand command)
    {
        // The serialized command is logged before validation, so rejected commands also appear in
        // the logs.
        _logger.LogInformation($"{MethodBase.GetCurrentMethod()?.DeclaringType?.FullName} - {MethodBase.GetCurrentMethod()?.Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
        var validationResult = await _unSetSignatoriesValidator.ValidateAsync(command);
        if (!validationResult.IsValid)
        {
            return new UnSetSignatoriesRespose() { Success = false };
        }
        // The person ID is reversed character by character before the repository call, so "abc123"
        // is sent as "321cba". PersonId must be non-null here, since ToCharArray throws on null.
        var result = await _arcBusinessRepository.UnSetSignatories(new string(command.PersonId.ToCharArray().Reverse().ToArray()));
        return new UnSetSignatoriesRespose() { Success = result };
    }
}
