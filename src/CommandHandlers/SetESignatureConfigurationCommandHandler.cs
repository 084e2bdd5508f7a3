/*
 * Saves the e-signature configurations carried by a command through the repository and wraps the
 * status the repository returns in a response object.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class SetESignatureConfigurationCommandHandler : ICommandHandler<SetESignatureConfigurationCommand, SetESignatureConfigurationResponse>
    {
        private readonly IESingatureRepository _eSingatureRepository;
        private readonly ILogger<SetESignatureConfigurationCommandHandler> _logger;

        public SetESignatureConfigurationCommandHandler(IESingatureRepository eSingatureRepository, ILogger<SetESignatureConfigurationCommandHandler> logger)
        {
            _eSingatureRepository = eSingatureRepository;
            _logger = logger;
        }

        /// <summary>
        /// Synchronous entry point that blocks on HandleAsync and returns its result.
        /// </summary>
        public SetESignatureConfigurationResponse Handle(SetESignatureConfigurationCommand command)
        {
            return HandleAsync(command).Result;
        }

        public async Task<SetESignatureConfigurationResponse> HandleAsync(SetESignatureConfigurationCommand command)
        {
            var createdQueryConfigurationResponse = new SetESignatureConfigurationResponse();
            // The configurations are passed to the repository unchanged, and whatever status it
            // returns is reported as is; no validation happens here.
            createdQueryConfigurationResponse.Status = await _eSingatureRepository.SetESignatureConfigurations(command.ESignatureConfigurations);

            return createdQueryConfigurationResponse;
        }
    }
}
