/*
 * Publishes an A/B test campaign and arranges for its winner to be sent later. After validation
 * and a lookup scoped to the command's organization, it queues a SendAbCampaignCommand with
 * SendWinner false and marks the A/B test Published. It then builds a schedule whose payload
 * carries a SendWinningABTestCampaignCommand, the command the winning-campaign handler takes, and
 * hands that schedule to the scheduler queue. The two halves share only the A/B test id and an
 * organization id, which the payload takes from the security context.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Arc.Entities;
using Dalsalix.Arc.Entities.ArcScheduler;
using Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Schedule;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Schedule;
using Dalsalix.Blocks.Business.Signature.Services.JobHandlers.Contracts;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class SendScheduledABTestCampaignCommandHandler : ICommandHandler<SendScheduledABTestCampaignCommand, SendScheduledABTestCampaignResponse>
    {
        private readonly SendScheduledABTestCampaignValidator _validator;
        private readonly ILogger<SendScheduledABTestCampaignCommandHandler> _logger;
        private readonly ICampaignRepository _repo;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly IServiceClient _client;

        public SendScheduledABTestCampaignCommandHandler(SendScheduledABTestCampaignValidator validator, ILogger<SendScheduledABTestCampaignCommandHandler> logger, ICampaignRepository repo, ISecurityContextProvider securityContextProvider, IServiceClient client)
        {
            _validator = validator;
            _logger = logger;
            _repo = repo;
            _securityContextProvider = securityContextProvider;
            _client = client;
        }

        public async Task<SendScheduledABTestCampaignResponse> HandleAsync(SendScheduledABTestCampaignCommand command)
        {
            _logger.LogInformation("{DeclaringTypeFullName} - {CurrentMethodName} - Time {DateTimeNow} -For Command - {Command}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, DateTime.Now, JsonConvert.SerializeObject(command));

            ValidationResult validationResult = _validator.Validate(command);

            if (!validationResult.IsValid)
            {
                return new SendScheduledABTestCampaignResponse()
                {
                    Error = string.Join("; ", validationResult.Errors)
                };
            }

            _logger.LogInformation("Validated - {validationResult}", JsonConvert.SerializeObject(validationResult));

            // Null means not found within the command's organization; nothing has been queued or
            // changed at that point.
            ABTestCampaign? ABTestCampaign = await _repo.GetABTestCampaign(command.ABTestCampaignId, command.OrganizationId);
            if (ABTestCampaign == null)
            {
                return new SendScheduledABTestCampaignResponse()
                {
                    Error = "ABTestCampaign is not found."
                };
            }

            _logger.LogInformation("ABTestCampaign - {ABTestCampaign}", JsonConvert.SerializeObject(ABTestCampaign));
            _logger.LogInformation("Sending A & B test campaigns");

            //send to arcCampaign queue
            _client.SendToQueue<bool>("Arc.Campaign.Transactional.Listener", new SendAbCampaignCommand()
            {
                ItemId = command.ABTestCampaignId,
                SendWinner=false
            });

            //update status of ABTestCampaign
            await _repo.UpdateStatusOfABTestCampaign(command.ABTestCampaignId, "Published");

            // The schedule is built only after the status update has completed. If that update
            // throws, no winner is scheduled, although the first send is already queued.
            SaveScheduleForWinningCampaign(ABTestCampaign!);

            return new SendScheduledABTestCampaignResponse();
        }

        public void SaveScheduleForWinningCampaign(ABTestCampaign ABTestCampaign)
        {
            _logger.LogInformation("Saving schedule for winning campaign...");

            // OrganizationId here comes from the current caller's security context, not from the
            // incoming command.
            var SendScheduledCampaignCommand = new SendWinningABTestCampaignCommand()
            {
                ABTestCampaignId = ABTestCampaign.ItemId,
                OrganizationId = _securityContextProvider.GetSecurityContext().OrganizationId
            };

            var jobPayload = new ScheduleEventCommandHandler.JobPayload
            {
                ProcessName = JobIdentifierCodes.SendWinningABTestCampaignIdentifier,
                ProcessPayload = JsonConvert.SerializeObject(SendScheduledCampaignCommand)
            };

            // WinningMetric.Value is read as a number of hours from now in UTC. WinningMetric must
            // be set, since the null-forgiving operator only silences the compiler warning.
            DateTime runTime = DateTime.UtcNow.AddHours((double)ABTestCampaign.WinningMetric!.Value);
            // The fields are seconds, minute, hour, day of month, month, and ? for day of week.
            // With a value of 24 at 10:15 UTC, runTime is 10:15 the next day, and the string reads
            // 0 15 10 followed by that day and month.
            string cronString = $"0 {runTime.Minute} {runTime.Hour} {runTime.Day} {runTime.Month} ?";

            // The security context is read a second time for tenant, user and roles; the roles are
            // recorded in ImpersonateBy as a list.
            SecurityContext contextUser = _securityContextProvider.GetSecurityContext();

            // CorrelationId and the schedule's ItemId are two separate new GUIDs. The command is
            // serialized twice, first into JobPayload.ProcessPayload and then, inside the job
            // payload, into Schedule.Payload.
            var scheduleEvent = new RegisterScheduleEvent
            {
                CorrelationId = Guid.NewGuid().ToString(),
                ScheduleEventOperation = ScheduleEventOperation.Save,
                Schedule = new Dalsalix.Arc.Entities.ArcScheduler.Schedule
                {
                    ItemId = Guid.NewGuid().ToString(),
                    TenantId = contextUser.TenantId,
                    Payload = JsonConvert.SerializeObject(jobPayload),
                    CronExpression = cronString,
                    QueueName = "SignatureBusinessQueue",
                    ImpersonateBy = new ImpersonationUser { UserId = contextUser.UserId, Roles = contextUser.Roles.ToList() }
                }
            };

            // The scheduler queue receives the whole event, while the schedule itself names
            // SignatureBusinessQueue as its QueueName.
            _client.SendToQueue<bool>("ArcSchedulerQueue", scheduleEvent);

            _logger.LogInformation("Saving schedules... " + JsonConvert.SerializeObject(scheduleEvent));
        }
    }
}
