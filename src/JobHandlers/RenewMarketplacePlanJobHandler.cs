/*
 * Job handler that ignores its string payload and submits a new, empty RenewMarketplacePlanCommand
 * through the shared CommandHandler, awaiting the call and discarding the MarketplaceResponse it
 * yields.
 */
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace;

namespace Dalsalix.Blocks.Business.Signature.Services.JobHandlers
{
    public class RenewMarketplacePlanJobHandler : IJobHandler
    {
        private readonly CommandHandler _commandHandler;
        public RenewMarketplacePlanJobHandler(CommandHandler commandHandler)
        {
            _commandHandler = commandHandler;
        }
        public async Task Handle(string scheduledEventCommand)
        {
            await _commandHandler.SubmitAsync<RenewMarketplacePlanCommand, MarketplaceResponse>(new RenewMarketplacePlanCommand());
        }
    }
}
