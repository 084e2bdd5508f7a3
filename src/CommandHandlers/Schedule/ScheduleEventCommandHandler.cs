/*
 * Runs a scheduled job by unpacking the event's JSON payload into a process name and an inner
 * payload. It looks up the handler for that name through the factory and passes it the inner
 * payload. A name with no handler is skipped without error, and a completed run returns an empty
 * CommandResponse.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Schedule;
using Dalsalix.Blocks.Business.Signature.Services.JobHandlers;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Schedule
{
    public class ScheduleEventCommandHandler : ICommandHandler<ScheduledEventCommand, CommandResponse>
    {
        public IJobHandlerFactory _jobHandlerFactory;

        public ScheduleEventCommandHandler(IJobHandlerFactory jobHandlerFactory)
        {
            _jobHandlerFactory = jobHandlerFactory;
        }

        public CommandResponse Handle(ScheduledEventCommand command)
        {
            return HandleAsync(command).Result;
        }

        public async Task<CommandResponse> HandleAsync(ScheduledEventCommand command)
        {
            // Only the outer wrapper is parsed here. ProcessPayload stays a string for the chosen
            // handler to interpret.
            var job = JsonConvert.DeserializeObject<JobPayload>(command.Payload);
            var handler = _jobHandlerFactory.GetHandler(job.ProcessName);
            if (handler != null)
            {
                await handler.Handle(job.ProcessPayload);
            }

            return await Task.FromResult(new CommandResponse());
        }

        /// <summary>
        /// The shape expected in ScheduledEventCommand.Payload: a process name that selects the
        /// handler, and that handler's own payload as a string.
        /// </summary>
        public class JobPayload
        {
            public string ProcessName { get; set; }
            public string ProcessPayload { get; set; }
        }
    }
}
