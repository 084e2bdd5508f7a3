/*
 * Job handler that ignores its string payload and submits a new, empty AutoRenewalReminderCommand
 * through the shared CommandHandler, awaiting the call and discarding the MarketplaceResponse it
 * yields.
 */
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.JobHandlers
{
    public class AutoRenewalReminderJobHandler : IJobHandler
    {
        private readonly CommandHandler _commandHandler;
        public AutoRenewalReminderJobHandler(CommandHandler commandHandler)
        {
            _commandHandler = commandHandler;
        }
        public async Task Handle(string scheduledEventCommand)
        {
           await _commandHandler.SubmitAsync<AutoRenewalReminderCommand, MarketplaceResponse>(new AutoRenewalReminderCommand());
        }
    }
}
