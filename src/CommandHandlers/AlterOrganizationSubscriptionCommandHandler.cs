/*
 * Forwards a subscription change for an organization to the feature repository and turns its
 * boolean outcome into the response's Success flag. The synchronous Handle simply waits on
 * HandleAsync, so both entry points share one path.
 */
using System;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers;

public class AlterOrganizationSubscriptionCommandHandler:ICommandHandler<AlterOrganizationSubscriptionCommand, AlterOrganizationSubscriptionResponse>
{
    private readonly IFeatureRepository _featureRepository;
    private readonly ILogger<AlterOrganizationSubscriptionCommandHandler> _logger;
    
    public AlterOrganizationSubscriptionCommandHandler(IFeatureRepository featureRepository, ILogger<AlterOrganizationSubscriptionCommandHandler> logger)
    {
        _featureRepository = featureRepository;
        _logger = logger;
    }
    
    public AlterOrganizationSubscriptionResponse Handle(AlterOrganizationSubscriptionCommand command)
    {
        return HandleAsync(command).GetAwaiter().GetResult();
    }

    public async Task<AlterOrganizationSubscriptionResponse> HandleAsync(AlterOrganizationSubscriptionCommand command)
    {
        // The whole command is serialized into the log line, together with the local time and the
        // declaring type and method name.
        _logger.LogInformation($"{MethodInfo.GetCurrentMethod().DeclaringType.FullName} - {MethodInfo.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
        // Unlike the licensing handler, this one makes no null or organization id check, so the
        // command reaches the repository exactly as received.
        var updated = await _featureRepository.AlterOrganizationSubscription(command);
        // Both branches build the same response type, so Success always equals the value the
        // repository returned.
        if (updated)
        {
            return new AlterOrganizationSubscriptionResponse
            {
                Success = true
            };
        }
        return new AlterOrganizationSubscriptionResponse
        {
            Success = false
        };
    }
}
