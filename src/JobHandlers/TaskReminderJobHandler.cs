/*
 * Sends Task_Reminder emails for the tasks the repository returns for the 24 hours starting when
 * the job runs. Tasks are fetched in pages of 100, and for each task the assignees are resolved to
 * persons. Every non-null person gets one email whose sender name comes from the task's creator.
 * Mail failures are logged and skipped, so one failure does not stop the run.
 */
using System.Reflection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Schedule;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices;
using Dalsalix.Blocks.Business.Signature.Services.JobHandlers.Contracts;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.MailService.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.JobHandlers;

public class TaskReminderJobHandler:IJobHandler
{
    private readonly ITaskBoardRepository _taskBoardRepository;
    private readonly ILogger<TaskReminderJobHandler> _logger;
    private readonly EmailHelperService _emailHelperService;

    public TaskReminderJobHandler(ITaskBoardRepository taskBoardRepository, ILogger<TaskReminderJobHandler> logger, EmailHelperService emailHelperService)
    {
        _logger = logger;
        _taskBoardRepository = taskBoardRepository;
        _emailHelperService = emailHelperService;
    }


    public async Task Handle(string scheduledEventCommand)
    {
        _logger.LogInformation(
            $"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command {DateTime.Now} - {JsonConvert.SerializeObject(scheduledEventCommand)}");

        int limit = 100;
        int skip = 0;
        int count = 0;
        int hours = 24;
        // The window is fixed once, so every page of a long run queries the same range.
        ScheduledPayload payload = new ScheduledPayload()
        {
            StartDate = DateTime.Now,
            EndDate = DateTime.Now.AddHours(hours)
        };
        while (true)
        {
            payload.Limit = limit;
            payload.Skip = skip;
            var tasks = (await _taskBoardRepository.GetTasksWithinDateRange(payload)).ToList();
            // Only an empty page ends the loop, so there is one more query than there are
            // non-empty pages.
            if (tasks is null || !tasks.Any())
            {
                break;
            }

            // count++ logs the pre-increment value, so the first page logs Loop Run 0 and Loop End
            // 1.
            _logger.LogInformation($"Loop Run {count++}: Payload - {JsonConvert.SerializeObject(payload)}");
            
            foreach (var task in tasks)
            {
                foreach (var person in await _taskBoardRepository.GetPersonsByCreatedBy(task.Assignees))
                {
                    if(person is not null ) 
                    {
                        _logger.LogInformation("Process Run: Task - "+task.Title+"; Person - "+person.Email);
                        await ProcessRemainderEmail(task,person);
                        _logger.LogInformation("Process End: Task - "+task.Title+"; Person - "+person.Email);
                    }
                }
            }
            _logger.LogInformation($"Loop End {count}: Payload - {JsonConvert.SerializeObject(payload)}");

            // Skip advances by the page size: 0, 100, 200 and so on.
            skip += limit;
        }
    }


    private async Task ProcessRemainderEmail(DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcTask.ArcTask task,
        DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person person)
    {
        string emailTemplateName = "Task_Reminder";
        // The creator is looked up again for every assignee email, with one repository call each.
        var members =
            await _taskBoardRepository.GetPersonsByCreatedBy(new[] { task.CreatedBy });
        // senderName falls back to Organization Admin when the creator is not found. dueDate uses
        // full weekday and month names and a 12-hour clock in the current culture, and a task
        // without EndDate stores null.
        var dataObj = new Dictionary<string, string>
        {
            { "userName", person.FirstName + " " + person.LastName },
            { "taskName", task.Title },
            { "senderName", members is not null && members.Count > 0? members[0].FirstName + " " + members[0].LastName:"Organization Admin" },
            {"dueDate", task.EndDate?.ToString("dddd, dd MMMM yyyy hh:mm tt")}
        };
        var subjectObj = new Dictionary<string, string>
        {
            { "taskName", task.Title },
            {"dueDate", task.EndDate?.ToString("dddd, dd MMMM yyyy hh:mm tt")}
        };

        var emailModel = new SendMailToEmailCommand
        {
            Attachments = new string[0],
            Bcc = new string[0],
            Cc = new string[0],
            ReplyTo = new string[0],
            Language = person.Language,
            Purpose = emailTemplateName,
            To = new[] {
                person.Email
            },
            DataContext = dataObj,
            Subject = subjectObj
        };
        
        var isMailSent = await _emailHelperService.SendAsync(emailModel,task.OrganizationId);
        // Logged instead of thrown, so the remaining tasks and persons are still processed.
        if (isMailSent is false)
        {
            _logger.LogError("Error in sending mail on "+emailTemplateName+" for "+person.Email);
        }
    }
}
