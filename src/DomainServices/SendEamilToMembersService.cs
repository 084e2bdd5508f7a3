/*
 * Emails task assignees when they are added to or removed from a task. ProccessSendEmail loads the
 * person records for both id lists and the board for the task's list, then sends one email per
 * person: Task_Invitation for new assignees and Task_Unassigned for removed ones. Invitation
 * emails also need the task-board configuration to build a sign-in link to the task, board and
 * list, and the email to that person is skipped if the configuration or the link is missing. Send
 * failures are logged rather than thrown.
 */
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands.TaskBoard;
using Dalsalix.Blocks.Business.Signature.Services.DTO;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcTask;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.DomainServices;

public class SendEamilToMembersService
{
    private readonly ILogger<SendEamilToMembersService> _logger;
    private readonly ISecurityContextProvider _securityContextProvider;
    private readonly IArcBusinessRepository _repository;
    private readonly ITaskBoardRepository _taskBoardRepository;
    private readonly EmailHelperService _emailHelperService;

    public SendEamilToMembersService(
        ILogger<SendEamilToMembersService> logger,
        IArcBusinessRepository repository,
        ITaskBoardRepository taskBoardRepository,
        ISecurityContextProvider securityContextProvider,
        EmailHelperService emailHelperService)
    {
        _logger = logger;
        _securityContextProvider = securityContextProvider;
        _repository = repository;
        _taskBoardRepository = taskBoardRepository;
        _emailHelperService = emailHelperService;
    }

    /// <summary>
    /// Emails go out one after another, first all new assignees and then all removed ones, so an
    /// exception in any send stops the rest.
    /// </summary>
    public async Task ProccessSendEmail(string[] newAssigneeIds, string[] removedAssigneeIds, ArcTask task)
    {
        List<Person> newAssigneesDetails = await _taskBoardRepository.GetPersonsByCreatedBy(newAssigneeIds);
        List<Person> removedAssigneesDetails = await _taskBoardRepository.GetPersonsByCreatedBy(removedAssigneeIds);
        // The board is loaded once and shared by every email; its ItemId is used only in
        // invitation links.
        ArcTaskConfig board = await _repository.GetTaskConfigByListId(task.ListId);

        foreach (var new_assignee in newAssigneesDetails)
        {
            await SendEmail(new_assignee, task, board, "Task_Invitation");
        }

        foreach (var remove_assignee in removedAssigneesDetails)
        {
            await SendEmail(remove_assignee, task, board, "Task_Unassigned");
        }
    }

    /// <summary>
    /// A null person is skipped without error, so a null entry in the loaded lists does not stop
    /// the loop.
    /// </summary>
    public async Task SendEmail(Person person, ArcTask task, ArcTaskConfig board, string emailTemplateName)
    {
        if (person == null) { return; }

        var basicDataContext = new Dictionary<string, string>
                                {
                                    {"assigneeName", person.FirstName + " " + person.LastName},
                                    {"taskName", task.Title },
                                    {"senderName", _securityContextProvider.GetSecurityContext().DisplayName}
                                };

        if (emailTemplateName == "Task_Invitation")
        {
            string reviewTask;
            // The task-board configuration is fetched again for each invited person, not once per
            // call.
            var ArcTaskConfigaration = await _taskBoardRepository.GetArcTaskConfigaration();
            if (ArcTaskConfigaration == null)
            {
                _logger.LogError($"No TaskConfiguration found");
                return;
            }

            // The sign-in URI variables are given in the order task item id, board item id, list
            // id; changing that order changes the link that is produced.
            var appConfig = new ArcAppConfig()
            {
                OrganizationId = ArcTaskConfigaration.OrganizationId,
                ClickOnceSignInUriTemplate = ArcTaskConfigaration.ClickOnceSignInUriTemplate,
                UrlShortnerServiceUriWithVersion = ArcTaskConfigaration.UrlShortnerServiceUriWithVersion,
                LogInLinkExpirationTimeInHours = ArcTaskConfigaration.LogInLinkExpirationTimeInHours,
                ClickOnceSignInUriVariables = new List<string>() { task.ItemId, board.ItemId, task.ListId }
            };

            reviewTask = await _emailHelperService.CreateLoginLink(appConfig, person, emailTemplateName);
            // When no link can be created, the invitation is silently dropped for this person.
            if (reviewTask == null) { return; }

            // Replaces the basic context so the invitation template also receives the reviewTask
            // link alongside the same name, task and sender values.
            basicDataContext = new Dictionary<string, string>
                                {
                                    {"assigneeName", person.FirstName + " " + person.LastName},
                                    {"reviewTask", reviewTask},
                                    {"taskName", task.Title },
                                    {"senderName", _securityContextProvider.GetSecurityContext().DisplayName}
                                };
        }
        
        // Language is taken from the recipient's record, the template is chosen by Purpose, and
        // the subject data carries only the task title.
        var sendMailToEmailCommand = new DalsalixBlocks.MailService.Services.Commands.SendMailToEmailCommand
        {
            Attachments = new string[] { },
            Bcc = new string[] { },
            Cc = new string[] { },
            ReplyTo = new string[] { },
            Language = person.Language,
            Purpose = emailTemplateName,
            To = new string[] { person.Email },
            DataContext = basicDataContext,
            Subject = new Dictionary<string, string>()
                        {
                            {"taskName", task.Title }
                        }
        };

        var success = await _emailHelperService.SendAsync(sendMailToEmailCommand);
        // A failed send is only logged, and the caller is not told.
        if (!success)
        {
            _logger.LogError("Notify_Share", "Error in sending mail on " + emailTemplateName + " for shared files/folders " + person.Email);
        }
    }
}
