/*
 * Answers a configuration query by passing the command's organization id straight to the
 * e-signature repository and wrapping whatever list it returns in a new response. There is no
 * validation step, so an empty or missing organization id reaches the repository unchanged.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class GetESignatureConfigurationCommandHandler : ICommandHandler<GetESignatureConfigurationCommand, GetESignatureConfigurationResponse>
    {
        private readonly IESingatureRepository _eSingatureRepository;
        private readonly ILogger<GetESignatureConfigurationCommandHandler> _logger;
        public GetESignatureConfigurationCommandHandler(IESingatureRepository eSingatureRepository, ILogger<GetESignatureConfigurationCommandHandler> logger)
        {
            _eSingatureRepository = eSingatureRepository;
            _logger = logger;
        }

        public async Task<GetESignatureConfigurationResponse> HandleAsync(GetESignatureConfigurationCommand command)
        {
            // Any exception from the repository propagates to the caller instead of being turned
            // into a response.
            return new GetESignatureConfigurationResponse()
            {
                ESignatureConfigurations = await _eSingatureRepository.GetESignatureConfigurations(command.OrganizationId)
            };
        }
    }
}
