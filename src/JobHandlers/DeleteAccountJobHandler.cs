/*
 * Job handler that turns a scheduled job's JSON payload into a DeleteAccountOffloadedCommand and
 * submits it through the CommandHandler, awaiting the call and discarding its bool result.
 */
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.JobHandlers
{
    public class DeleteAccountJobHandler : IJobHandler
    {
        private readonly CommandHandler _commandHandler;
        public DeleteAccountJobHandler(CommandHandler commandHandler)
        {
            _commandHandler = commandHandler;
        }
        public async Task Handle(string scheduledEventCommand)
        {
            // Malformed JSON throws here, so nothing is submitted.
            var command = JsonConvert.DeserializeObject<DeleteAccountOffloadedCommand>(scheduledEventCommand);
            await _commandHandler.SubmitAsync<DeleteAccountOffloadedCommand, bool>(command);
        }
    }
}
