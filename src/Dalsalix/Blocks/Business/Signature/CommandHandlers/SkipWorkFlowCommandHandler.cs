/*
 * Passes a skip-workflow command straight to SkipWorkFlowDomainService.ProcessAsync and returns
 * its response, with no validation or logging of its own. Handle blocks on the async path.
 */
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices;

using DalsalixBlocks.Genesis.Framework.Infrastructure;

using System;
using System.Threading.Tasks;


namespace Dalsalix.Blocks.Business.Signature.CommandHandlers
{
    public class SkipWorkFlowCommandHandler : ICommandHandler<SkipWorkFlowCommand, SkipWorkFlowResponse>
    {
        private readonly SkipWorkFlowDomainService _skipWorkFlowDomainService;

        public SkipWorkFlowCommandHandler(SkipWorkFlowDomainService skipWorkFlowDomainService)
        {
            _skipWorkFlowDomainService = skipWorkFlowDomainService;
        }

        public SkipWorkFlowResponse Handle(SkipWorkFlowCommand command)
        {
            return HandleAsync(command).Result;
        }

        public async Task<SkipWorkFlowResponse> HandleAsync(SkipWorkFlowCommand command)
        {
          return await _skipWorkFlowDomainService.ProcessAsync(command);
        }
    }
}
