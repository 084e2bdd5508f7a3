/*
 * Runs a scheduled A/B test campaign send. The job's JSON payload is logged, deserialized into a
 * SendScheduledABTestCampaignCommand, logged again in parsed form and then submitted through the
 * CommandHandler, whose response is discarded. The two log entries let the raw payload be compared
 * with what the deserializer produced.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Reflection;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.JobHandlers
{
    public class SendScheduledABTestCampaignJobHandler : IJobHandler
    {
        private readonly CommandHandler _commandHandler;
        private readonly ILogger<SendScheduledABTestCampaignJobHandler> _logger;

        public SendScheduledABTestCampaignJobHandler(CommandHandler commandHandler,
            ILogger<SendScheduledABTestCampaignJobHandler> logger)
        {
            _commandHandler = commandHandler;
            _logger = logger;
        }

        public async Task Handle(string scheduledEventCommand)
        {
            // The payload is already a string, so SerializeObject wraps it in quotes and escapes
            // its inner quotes in the log. DateTime.Now records local server time.
            _logger.LogInformation("{DeclaringTypeFullName} - {CurrentMethodName} - Time {DateTimeNow} -For Command - {Command}",
                new object[] { MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, DateTime.Now, JsonConvert.SerializeObject(scheduledEventCommand) });
            // Malformed JSON throws here after the first log entry, so a failed run leaves only
            // the raw payload logged.
            var command = JsonConvert.DeserializeObject<SendScheduledABTestCampaignCommand>(scheduledEventCommand);
            _logger.LogInformation("Command for scheduling A/B test campaign - {Command}", 
                JsonConvert.SerializeObject(command));
            await _commandHandler.SubmitAsync<SendScheduledABTestCampaignCommand, SendScheduledABTestCampaignResponse>(command);
        }
    }
}
