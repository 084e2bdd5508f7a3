/*
 * Turns a stored A/B test campaign into two real email campaigns, then either sends them at once
 * or schedules them. HandleAsync drives the whole path. It loads the A/B test record, builds one
 * base campaign from it with ProcessCampaign, and attaches media entries with
 * ProcessCampaignMediaDetails. ProcessABTestCampaign then splits that base into variants A and B.
 * Both variants are created through CampaignService, and their IDs are saved back on the A/B
 * record. The record's action type then picks between an immediate send plus a timed winner job,
 * or one timed job for the test send. Each timed job reaches the scheduler queue as a cron
 * expression wrapping a serialized command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Arc.Entities.ArcScheduler;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Schedule;
using Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Schedule;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices.Campaign;
using Dalsalix.Blocks.Business.Signature.Services.JobHandlers.Contracts;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.MailService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.UltimateCampaign;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    /// <summary>
    /// Handles the command only through HandleAsync; its boolean result reports whether both
    /// variant campaigns were created.
    /// </summary>
    public class MakeABTestCampaignCommandHandler : ICommandHandler<MakeABTestCampaignCommand, bool>
    {
        private readonly ILogger<MakeABTestCampaignCommandHandler> _logger;
        private readonly ICampaignRepository _repo;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly IServiceClient _client;
        /// <summary>
        /// Creates the variant campaigns. A false result from it skips every later step in
        /// HandleAsync.
        /// </summary>
        private readonly CampaignService _campaignService;

        public MakeABTestCampaignCommandHandler(
            ILogger<MakeABTestCampaignCommandHandler> logger,
            ICampaignRepository repo,
            ISecurityContextProvider securityContextProvider,
            IServiceClient client,
            CampaignService campaignService)
        {
            _logger = logger;
            _repo = repo;
            _securityContextProvider = securityContextProvider;
            _client = client;
            _campaignService = campaignService;
        }

        public bool Handle(MakeABTestCampaignCommand command)
        {
            // Synchronous handling is not offered, so callers must use HandleAsync.
            throw new NotSupportedException();
        }

        public async Task<bool> HandleAsync(MakeABTestCampaignCommand command)
        {
            // Logs the whole command as JSON, along with this type's full name and the method
            // name, both read by reflection at run time.
            _logger.LogInformation("{DeclaringTypeFullName} - {CurrentMethodName} - Time {DateTimeNow} -For Command - {Command}",
                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, DateTime.Now, JsonConvert.SerializeObject(command));
            // The command's ItemId identifies the A/B test record. The same ID is later used to
            // store the variant IDs, queue the send, set the status and build the scheduled
            // commands.
            var ABTestCampaign = await _repo.GetABTestCampaign(command.ItemId);
            var campaignWithDetails = ProcessCampaign(ABTestCampaign);
            // Media details are built before the split, so both variants start with the same media
            // list, indexed like the base campaign's Filters.
            campaignWithDetails = await ProcessCampaignMediaDetails(campaignWithDetails);
            var (campaignA, campaignB) = await ProcessABTestCampaign(ABTestCampaign, campaignWithDetails);

            // The two creations run in sequence, and B is attempted whatever A returns. Saving
            // IDs, sending and scheduling need both results to be true.
            var createCampaignResultA = await _campaignService.CreateCampaign(campaignA);
            _logger.LogInformation($"Result of createCampaignResultA -- {createCampaignResultA}");
            var createCampaignResultB = await _campaignService.CreateCampaign(campaignB);
            _logger.LogInformation($"Result of createCampaignResultB -- {createCampaignResultB}");
            if (createCampaignResultA && createCampaignResultB)
            {
                // campaignA keeps the base campaign's ItemId, and campaignB carries the fresh one
                // set in ProcessABTestCampaign.
                var updateABTestCampaignIdsResult = await _repo.UpdateABTestCampaignIds(
                    command.ItemId,
                    campaignA.ItemId,
                    campaignB.ItemId
                );
                _logger.LogInformation($"Result of updateABTestCampaignIdsResult -- {updateABTestCampaignIdsResult}");

                if (updateABTestCampaignIdsResult)
                {
                    // Only the A/B record's own action type is checked here. ProcessCampaign marks
                    // the base campaign, and so both variants, as REGULAR either way.
                    if (ABTestCampaign.CampaignActionType == "REGULAR")
                    {
                        _logger.LogInformation("Sending A & B Test Campaigns");

                        // Asks the transactional listener to send the A/B campaign now. SendWinner
                        // is false for this first send; the winner is left to the job that
                        // SaveScheduleForWinningCampaign registers. The queue call is not awaited
                        // and its result is not checked.
                        _client.SendToQueue<bool>("Arc.Campaign.Transactional.Listener",new SendAbCampaignCommand { ItemId=command.ItemId,SendWinner=false});

                        await _repo.UpdateStatusOfABTestCampaign(command.ItemId, "Published");
                        SaveScheduleForWinningCampaign(ABTestCampaign);
                    }
                    else
                    {
                        // Any other action type defers the test send to the record's ScheduleTime.
                        // No status change and no winner job happen on this path.
                        SaveScheduleForABTestCampaign(ABTestCampaign);
                    }

                }
            }

            // The result reflects only the two creations. For example, if both are created but the
            // ID update returns false, true is returned with nothing sent or scheduled.
            return createCampaignResultA & createCampaignResultB;
          }
        /// <summary>
        /// Builds the base campaign from the A/B record. A fresh GUID serves as both ItemId and
        /// WorkflowInstance, and the audit and tenant fields come from the current security
        /// context. Roles come from the organization ID: "org7" gives "admin", "admin_org7" and
        /// "user_org7" for both reading and updating. Targeting and segmentation fields are copied
        /// unchanged. Media details and schedule are left for later steps.
        /// </summary>
        public ArcCampaign ProcessCampaign(ABTestCampaign command )
        {
            var itemId = Guid.NewGuid().ToString();
            var securityContext = _securityContextProvider.GetSecurityContext();

            var campaign = new ArcCampaign
            {
                ItemId = itemId,
                CreatedBy = securityContext.UserId,
                CreateDate = DateTime.Now,
                Language = "en-US",
                LastUpdateDate = DateTime.Now,
                LastUpdatedBy = securityContext.UserId,
                Tags = new[] { "Is-A-ArcCampaign", "Is-A-ABTestCampaign" },
                TenantId = securityContext.TenantId,
                RolesAllowedToRead = new[] { "admin", "admin_" + command.OrganizationId, "user_" + command.OrganizationId },
                RolesAllowedToUpdate = new[] { "admin", "admin_" + command.OrganizationId, "user_" + command.OrganizationId },
                Type = "Email",
                CampaignActionType = "REGULAR",
                Name = command.Name,
                WorkflowInstance = itemId,
                OrganizationId = command.OrganizationId,
                Status = "Published",
                Filters = command.Filters,
                CampaignPublishGraphQLQuery = command.CampaignPublishGraphQLQuery,
                IsCampaignTargetAll = command.IsCampaignTargetAll,
                CampaignPublisherDetailForTargetAll = command.CampaignPublisherDetailForTargetAll,
                SegmentationType = command.SegmentationType,
                SegmentationExternalInfo = command.SegmentationExternalInfo
            };

            return campaign;
        }

        /// <summary>
        /// Adds one media entry for a target-all campaign, or one entry per filter otherwise.
        /// Templates are fetched one at a time, each awaited in turn. With no target-all and an
        /// empty Filters array, the list stays empty. Here Templet receives the template's ItemId,
        /// and Subject receives the template's subject.
        /// </summary>
        private async Task<ArcCampaign> ProcessCampaignMediaDetails(ArcCampaign campaign)
        {
            var campaignMediaDetails = new List<CampaignMediaDetails>();

            if (campaign.IsCampaignTargetAll)
            {
                var emailTemplateInfo = campaign.CampaignPublisherDetailForTargetAll;
                var template = await _repo.GetEmailTemplate(emailTemplateInfo.TemplateId);
                campaignMediaDetails.Add(new CampaignMediaDetails
                {
                    MediaId = emailTemplateInfo.ItemId,
                    CampaignType = campaign.Type,
                    Entity = "ArcLeadAndTimeLines",
                    Filter = campaign.CampaignPublishGraphQLQuery,
                    Templet =template.ItemId,
                    Subject = template.TemplateSubject,
                    FooterRequired = false
                });
            }
            else
            {
                // Filters are walked in order, so media entry i belongs to Filters[i].
                // ProcessABTestCampaign relies on that pairing when it indexes both arrays
                // together.
                foreach (var filter in campaign.Filters)
                {
                    var emailTemplateInfo = filter.CampaignPublisherDetail;
                    var template = await _repo.GetEmailTemplate(emailTemplateInfo.TemplateId);
                    campaignMediaDetails.Add(new CampaignMediaDetails
                    {
                        MediaId = filter.ItemId,
                        CampaignType = campaign.Type,
                        Entity = "ArcLeadAndTimeLines",
                        Filter = filter.SegmentationGraphQLQuery,
                        Templet = template.ItemId,
                        Subject = template.TemplateSubject,
                        FooterRequired = false
                    });
                }
            }

            campaign.CampaignMediaDetails = campaignMediaDetails;

            return campaign;
        }

        /// <summary>
        /// Derives schedule fields from ScheduleCampaign.ScheduleDate, so ScheduleCampaign must
        /// already be set on the campaign. It builds a 12-hour date and time split, a window from
        /// 15 minutes before to 15 minutes after, and a cron string whose fields are seconds,
        /// minute, hour, day of month, month and "?".
        /// </summary>
        private ArcCampaign ProcessScheduleCampaign(ArcCampaign campaign)
        {
            var campaignScheduleDate = new CampaignScheduleDate
            {
                Day = campaign.ScheduleCampaign.ScheduleDate.Day,
                Month = campaign.ScheduleCampaign.ScheduleDate.Month,
                Year = campaign.ScheduleCampaign.ScheduleDate.Year,
            };

            // Hours above 12 lose 12, and the meridian turns PM from hour 12 upward. For example,
            // 14:30 gives Hour 2 PM, 12:05 gives Hour 12 PM, and 00:10 gives Hour 0 AM.
            var campaignScheduleTime = new CampaignScheduleTime
            {
                Hour = campaign.ScheduleCampaign.ScheduleDate.Hour <= 12 ? campaign.ScheduleCampaign.ScheduleDate.Hour : (campaign.ScheduleCampaign.ScheduleDate.Hour - 12),
                Minute = campaign.ScheduleCampaign.ScheduleDate.Minute,
                Meridian = (campaign.ScheduleCampaign.ScheduleDate.Hour > 11) ? "PM" : "AM",
                TimeZone = "",
            };
            // Replaces the schedule object while keeping the original ScheduleDate. For 14:30 on 5
            // March, StartDate is 14:15, EndDate is 14:45, and the cron, built from the 12-hour
            // Hour, is "0 30 2 5 3 ?".
            campaign.ScheduleCampaign = new ArcCampaignSchedule
            {
                ScheduleDate = campaign.ScheduleCampaign.ScheduleDate,
                StartDate = campaign.ScheduleCampaign.ScheduleDate.AddMinutes(-15),
                EndDate = campaign.ScheduleCampaign.ScheduleDate.AddMinutes(15),
                CronDate = campaignScheduleDate,
                CronTime = campaignScheduleTime,
                CronExpression =
                "0 " + campaignScheduleTime.Minute.ToString() + " " + campaignScheduleTime.Hour.ToString() + " " + campaignScheduleDate.Day.ToString() + " " + campaignScheduleDate.Month.ToString() + " ?",
            };

            // Mirrors the schedule onto the campaign's top-level fields, marks it as scheduled and
            // resets TimesSent to 0.
            campaign.DatePublished = campaign.ScheduleCampaign.ScheduleDate;
            campaign.ScheduleTime = campaign.ScheduleCampaign.ScheduleDate;
            campaign.StartDate = campaign.ScheduleCampaign.StartDate;
            campaign.EndDate = campaign.ScheduleCampaign.EndDate;
            campaign.IsRecurringOrScheduled = true;
            campaign.ScheduledorRecurringStatus = "Scheduled";
            campaign.TimesSent = 0;
            campaign.CronExpression = campaign.ScheduleCampaign.CronExpression;

            return campaign;
        }

        /// <summary>
        /// Serializing to JSON and reading back gives two independent copies of the base campaign,
        /// so later edits to one variant do not touch the other or the base.
        /// </summary>
        public async Task<(ArcCampaign, ArcCampaign)> ProcessABTestCampaign(ABTestCampaign command, ArcCampaign campaign)
        {
            var campaignA = JsonConvert.DeserializeObject<ArcCampaign>(JsonConvert.SerializeObject(campaign));
            var campaignB = JsonConvert.DeserializeObject<ArcCampaign>(JsonConvert.SerializeObject(campaign));
            // Only B gets a new identity; A keeps the base campaign's ItemId and WorkflowInstance.
            campaignB.ItemId = Guid.NewGuid().ToString();
            campaignB.WorkflowInstance = campaignB.ItemId;
            // An unrecognised TestParameter leaves the two variants identical except for B's
            // ItemId and WorkflowInstance.
            switch (command.TestParameter)
            {
                case "SUBJECT_LINE":
                    if (campaign.IsCampaignTargetAll)
                    {
                        // Copies B's template under a new ItemId with the B subject line, and
                        // stores it as a new template. A keeps the original template and subject.
                        // B's publisher detail is replaced by one with a new ItemId that points at
                        // the copy.
                        var template = await _repo.GetEmailTemplate(campaignB.CampaignPublisherDetailForTargetAll.TemplateId);
                        template.ItemId = Guid.NewGuid().ToString();
                        template.TemplateSubject = command.TestParameterDetails.SubjectLines.BSubjectLine;
                        await _repo.InsertEmailTemplate(template);
                        campaignB.CampaignPublisherDetailForTargetAll = new CampaignPublisherDetail
                        {
                            ItemId = Guid.NewGuid().ToString(),
                            TemplateId = template.ItemId
                        };

                        // Index 0 is the single entry that ProcessCampaignMediaDetails builds for
                        // a target-all campaign.
                        campaignB.CampaignMediaDetails[0].Subject = template.TemplateSubject;

                        // A non-empty AFromName is applied to both variants, so the subject line
                        // stays the only difference. A null or empty name leaves the from-names
                        // unset.
                        if (!string.IsNullOrEmpty(command.TestParameterDetails.FromNames.AFromName))
                        {
                            campaignA.CampaignMediaDetails[0].CustomFromName = command.TestParameterDetails.FromNames.AFromName;
                            campaignB.CampaignMediaDetails[0].CustomFromName = command.TestParameterDetails.FromNames.AFromName;
                        }
                    }
                    else
                    {
                        // Creates one new template per filter, even when several filters share a
                        // template. Index i of Filters matches media entry i.
                        for (int i = 0; i < campaignB.Filters.Length; i++)
                        {
                            var template = await _repo.GetEmailTemplate(campaignB.Filters[i].CampaignPublisherDetail.TemplateId);
                            template.ItemId = Guid.NewGuid().ToString();
                            template.TemplateSubject = command.TestParameterDetails.SubjectLines.BSubjectLine;
                            await _repo.InsertEmailTemplate(template);
                            campaignB.Filters[i].CampaignPublisherDetail = new CampaignPublisherDetail
                            {
                                ItemId = Guid.NewGuid().ToString(),
                                TemplateId = template.ItemId
                            };
                            campaignB.CampaignMediaDetails[i].Subject = template.TemplateSubject;

                            if (!string.IsNullOrEmpty(command.TestParameterDetails.FromNames.AFromName))
                            {
                                campaignA.CampaignMediaDetails[i].CustomFromName = command.TestParameterDetails.FromNames.AFromName;
                                campaignB.CampaignMediaDetails[i].CustomFromName = command.TestParameterDetails.FromNames.AFromName;
                            }
                        }
                    }
                    break;
                case "FROM_NAME":
                    // Gives every media entry A's name on variant A and B's name on variant B. The
                    // names are written as given, even when null or empty.
                    for (int i = 0; i < campaignA.CampaignMediaDetails.ToArray().Length; i++)
                    {
                        campaignA.CampaignMediaDetails[i].CustomFromName = command.TestParameterDetails.FromNames.AFromName;
                        campaignB.CampaignMediaDetails[i].CustomFromName = command.TestParameterDetails.FromNames.BFromName;
                    }
                    break;
                case "CONTENT":
                    if (campaign.IsCampaignTargetAll)
                    {
                        // Each variant's publisher detail becomes the command's A or B content.
                        // Templet now holds the fetched template's body, replacing the ID stored
                        // there earlier.
                        campaignA.CampaignPublisherDetailForTargetAll = command.TestParameterDetails.Contents.AContent;
                        var aTemplate = await _repo.GetEmailTemplate(command.TestParameterDetails.Contents.AContent.TemplateId);
                        campaignA.CampaignMediaDetails[0].Templet = aTemplate.TemplateBody;

                        campaignB.CampaignPublisherDetailForTargetAll = command.TestParameterDetails.Contents.BContent;
                        var bTemplate = await _repo.GetEmailTemplate(command.TestParameterDetails.Contents.BContent.TemplateId);
                        campaignB.CampaignMediaDetails[0].Templet = bTemplate.TemplateBody;

                        if (!string.IsNullOrEmpty(command.TestParameterDetails.FromNames.AFromName))
                        {
                            campaignA.CampaignMediaDetails[0].CustomFromName = command.TestParameterDetails.FromNames.AFromName;
                            campaignB.CampaignMediaDetails[0].CustomFromName = command.TestParameterDetails.FromNames.AFromName;
                        }

                    }
                    else
                    {
                        // The same AContent and BContent objects go on every filter, and the same
                        // two templates are fetched again on each pass.
                        for (int i = 0; i < campaignA.Filters.Length; i++)
                        {
                            campaignA.Filters[i].CampaignPublisherDetail = command.TestParameterDetails.Contents.AContent;
                            var aTemplate = await _repo.GetEmailTemplate(command.TestParameterDetails.Contents.AContent.TemplateId);
                            campaignA.CampaignMediaDetails[i].Templet = aTemplate.TemplateBody;

                            campaignB.Filters[i].CampaignPublisherDetail = command.TestParameterDetails.Contents.BContent;
                            var bTemplate = await _repo.GetEmailTemplate(command.TestParameterDetails.Contents.BContent.TemplateId);
                            campaignB.CampaignMediaDetails[i].Templet = bTemplate.TemplateBody;

                            if (!string.IsNullOrEmpty(command.TestParameterDetails.FromNames.AFromName))
                            {
                                campaignA.CampaignMediaDetails[i].CustomFromName = command.TestParameterDetails.FromNames.AFromName;
                                campaignB.CampaignMediaDetails[i].CustomFromName = command.TestParameterDetails.FromNames.AFromName;
                            }
                        }
                    }
                    break;
            }

            return (campaignA, campaignB);
        }

        /// <summary>
        /// Registers a one-off job that runs WinningMetric.Value hours after the current UTC time,
        /// carrying a command with the A/B record ID and the caller's organization.
        /// </summary>
        public void SaveScheduleForWinningCampaign(ABTestCampaign ABTestCampaign)
        {
            _logger.LogInformation("Saving schedule for winning campaign...");
            var sendWinningCampaignCommand = new SendWinningABTestCampaignCommand
            {
                ABTestCampaignId = ABTestCampaign.ItemId,
                OrganizationId = _securityContextProvider.GetSecurityContext().OrganizationId
            };


            // The command is serialized into ProcessPayload, and the whole job payload is
            // serialized again into the schedule's Payload, so the command ends up as a JSON
            // string inside JSON.
            var payloadForSchedule = new ScheduleEventCommandHandler.JobPayload
            {
                ProcessName = JobIdentifierCodes.SendWinningABTestCampaignIdentifier,
                ProcessPayload = Newtonsoft.Json.JsonConvert.SerializeObject(sendWinningCampaignCommand),
            };

            // For example, a metric value of 4 at 10:20 UTC on 7 June gives 14:20 and the cron "0
            // 20 14 7 6 ?". Fractional values shift the minute as well.
            var scheduleTime = DateTime.UtcNow.AddHours((double)ABTestCampaign.WinningMetric.Value);
            var scheduleCron = $"0 {scheduleTime.Minute} {scheduleTime.Hour} {scheduleTime.Day} {scheduleTime.Month} ?";

            var securityContext = _securityContextProvider.GetSecurityContext();
            // The schedule is sent to "ArcSchedulerQueue", names "SignatureBusinessQueue" for the
            // job, and carries the current user and roles for impersonation. It gets new IDs for
            // both correlation and item.
            var registerScheduleCommand = new RegisterScheduleEvent
            {
                CorrelationId = Guid.NewGuid().ToString(),
                ScheduleEventOperation = ScheduleEventOperation.Save,
                Schedule = new Dalsalix.Arc.Entities.ArcScheduler.Schedule
                {
                    ItemId = Guid.NewGuid().ToString(),
                    TenantId = securityContext.TenantId,
                    Payload = Newtonsoft.Json.JsonConvert.SerializeObject(payloadForSchedule),
                    CronExpression = scheduleCron!,
                    QueueName = "SignatureBusinessQueue",
                    ImpersonateBy = new ImpersonationUser
                    {
                        UserId = securityContext.UserId,
                        Roles = securityContext.Roles.ToList()
                    }
                }
            };
            _client.SendToQueue<bool>("ArcSchedulerQueue", registerScheduleCommand);
            _logger.LogInformation("Saving schedules... " + Newtonsoft.Json.JsonConvert.SerializeObject(registerScheduleCommand));
        }

        /// <summary>
        /// Built the same way as the winner schedule, but with a different job identifier and
        /// command. The time is the A/B record's ScheduleTime, whose components go into the cron as
        /// stored, with no shift to UTC.
        /// </summary>
        public void SaveScheduleForABTestCampaign(ABTestCampaign ABTestCampaign)
        {
            _logger.LogInformation("Saving schedule for A/B test campaign...");
            var sendScheduledCampaignCommand = new SendScheduledABTestCampaignCommand
            {
                ABTestCampaignId = ABTestCampaign.ItemId,
                OrganizationId = _securityContextProvider.GetSecurityContext().OrganizationId
            };

            var payloadForSchedule = new ScheduleEventCommandHandler.JobPayload
            {
                ProcessName = JobIdentifierCodes.SendScheduledABTestCampaignIdentifier,
                ProcessPayload = Newtonsoft.Json.JsonConvert.SerializeObject(sendScheduledCampaignCommand),
            };

            var scheduleTime = ABTestCampaign.ScheduleTime.Value;
            var scheduleCron = $"0 {scheduleTime.Minute} {scheduleTime.Hour} {scheduleTime.Day} {scheduleTime.Month} ?"; ;

            var securityContext = _securityContextProvider.GetSecurityContext();
            var registerScheduleCommand = new RegisterScheduleEvent
            {
                CorrelationId = Guid.NewGuid().ToString(),
                ScheduleEventOperation = ScheduleEventOperation.Save,
                Schedule = new Dalsalix.Arc.Entities.ArcScheduler.Schedule
                {
                    ItemId = Guid.NewGuid().ToString(),
                    TenantId = securityContext.TenantId,
                    Payload = Newtonsoft.Json.JsonConvert.SerializeObject(payloadForSchedule),
                    CronExpression = scheduleCron!,
                    QueueName = "SignatureBusinessQueue",
                    ImpersonateBy = new ImpersonationUser
                    {
                        UserId = securityContext.UserId,
                        Roles = securityContext.Roles.ToList()
                    }
                }
            };
            _client.SendToQueue<bool>("ArcSchedulerQueue", registerScheduleCommand);
            _logger.LogInformation("Saving schedules... " + Newtonsoft.Json.JsonConvert.SerializeObject(registerScheduleCommand));
        }
    }
}
