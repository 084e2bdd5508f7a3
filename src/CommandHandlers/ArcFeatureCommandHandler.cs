/*
 * Answers an ArcFeatureCommand with a list of features. It logs the command as JSON and passes it
 * to the feature repository, which does the matching. Only the async path works, so callers must
 * use HandleAsync.
 */
using System.Reflection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    /// <summary>
    /// Lists the features matching the command; a null command lists every feature.
    /// </summary>
    public class ArcFeatureCommandHandler : ICommandHandler<ArcFeatureCommand, List<ArcFeature>>
    {
        private readonly IFeatureRepository _featureRepository;
        private readonly ILogger<ArcFeatureCommandHandler> _logger;

        public ArcFeatureCommandHandler(IFeatureRepository featureRepository, ILogger<ArcFeatureCommandHandler> logger)
        {
            _featureRepository = featureRepository;
            _logger = logger;
        }

        public List<ArcFeature> Handle(ArcFeatureCommand command)
        {
            // The synchronous entry point always throws NotSupportedException.
            throw new NotSupportedException();
        }

        public async Task<List<ArcFeature>> HandleAsync(ArcFeatureCommand command)
        {
            // Newtonsoft writes a null command as "null", so the log line still shows what was
            // asked.
            _logger.LogInformation($"{MethodBase.GetCurrentMethod()?.DeclaringType?.FullName} - {MethodBase.GetCurrentMethod()?.Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
            // Nothing is filtered or caught here. Any repository exception reaches the caller.
            return await _featureRepository.GetArcFeatures(command);
        }
    }
}
