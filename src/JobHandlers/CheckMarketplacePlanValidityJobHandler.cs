/*
 * Job handler that ignores its string payload and submits a new, empty
 * CheckMarketplacePlanValidityCommand through the shared CommandHandler, awaiting the call and
 * discarding the MarketplaceResponse it yields.
 */
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace;

namespace Dalsalix.Blocks.Business.Signature.Services.JobHandlers
{
    public class CheckMarketplacePlanValidityJobHandler : IJobHandler
    {
        private readonly CommandHandler _commandHandler;
        public CheckMarketplacePlanValidityJobHandler(CommandHandler commandHandler)
        {
            _commandHandler = commandHandler;
        }
        public async Task Handle(string scheduledEventCommand)
        {
           await _commandHandler.SubmitAsync<CheckMarketplacePlanValidityCommand, MarketplaceResponse>(new CheckMarketplacePlanValidityCommand());
        }
    }
}
