/*
 * Handles a licensing change request for one organization: the command is logged, turned away
 * early when it or its organization id is missing, and otherwise passed whole to the feature
 * repository. The repository result's acknowledgement flag becomes the response's Success value.
 */
using System;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MongoDB.Driver;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers;

public class AlterLicensingCommandHandler: ICommandHandler<AlterLicensingCommand, AlterLicensingResponse>
{
    private readonly IFeatureRepository _featureRepository;
    private readonly ILogger<AlterLicensingCommandHandler> _logger;
    
    public AlterLicensingCommandHandler(IFeatureRepository featureRepository, ILogger<AlterLicensingCommandHandler> logger)
    {
        _featureRepository = featureRepository;
        _logger = logger;
    }

    public AlterLicensingResponse Handle(AlterLicensingCommand command)
    {
        // Blocks the calling thread until the async path completes, so callers of the synchronous
        // interface get the same checks and result.
        return HandleAsync(command).GetAwaiter().GetResult();
    }

    public async Task<AlterLicensingResponse> HandleAsync(AlterLicensingCommand command)
    {
        _logger.LogInformation($"{MethodInfo.GetCurrentMethod().DeclaringType.FullName} - {MethodInfo.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");

        // A missing command, or an organization id that is empty or only whitespace, returns a
        // response with nothing set and never reaches the repository.
        if (command == null || string.IsNullOrWhiteSpace(command.OrganizationId))
        {
            return new AlterLicensingResponse();
        }
        
        var alterLicensingResult = await _featureRepository.AlterLicensing(command);
        _logger.LogInformation("Alter Licensing updated result: "+ JsonConvert.SerializeObject(alterLicensingResult));
        // Success comes only from IsAcknowledged, and no other part of the repository result is
        // read here.
        return new AlterLicensingResponse
        {
            Success = alterLicensingResult.IsAcknowledged
        };
    }
}
