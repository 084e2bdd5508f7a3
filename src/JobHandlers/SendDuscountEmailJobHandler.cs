/*
 * Job handler that deserializes a scheduled job's JSON payload into a SendDiscountEmailCommand and
 * submits it through the CommandHandler, discarding the CommandResponse. Malformed JSON throws
 * before anything is submitted.
 */
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.JobHandlers
{
    public class SendDuscountEmailJobHandler : IJobHandler
    {
        private readonly CommandHandler _commandHandler;
        public SendDuscountEmailJobHandler(CommandHandler commandHandler)
        {
            _commandHandler = commandHandler;
        }
        public async Task Handle(string scheduledEventCommand)
        {
            var command = JsonConvert.DeserializeObject<SendDiscountEmailCommand>(scheduledEventCommand);
            await _commandHandler.SubmitAsync<SendDiscountEmailCommand, CommandResponse>(command);
        }
    }
}
