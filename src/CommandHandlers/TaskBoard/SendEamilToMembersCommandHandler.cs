/*
 * Sends emails for a task when its assignees change, then records who has been emailed.
 * HandleAsync compares the current Assignees with EmailSentAssignees and passes the newly added
 * and the removed users to the email service. It then saves the task with EmailSentAssignees set
 * to the current assignees.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.TaskBoard;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcTask;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.TaskBoard
{
    public class SendEamilToMembersCommandHandler : ICommandHandler<SendEamilToMembersCommand, bool>
    {
        private readonly ILogger<SendEamilToMembersCommandHandler> _logger;
        private readonly ITaskBoardRepository _repository;
        private readonly SendEamilToMembersService _service;
        public SendEamilToMembersCommandHandler(
            ILogger<SendEamilToMembersCommandHandler> logger,
            ITaskBoardRepository repository,
            SendEamilToMembersService service)
        {
            _logger = logger;
            _repository = repository;
            _service = service;
        }
        public bool Handle(SendEamilToMembersCommand command)
        {
            return HandleAsync(command).GetAwaiter().GetResult();
        }

        public async Task<bool> HandleAsync(SendEamilToMembersCommand command)
        {
            _logger.LogInformation(MethodBase.GetCurrentMethod().DeclaringType.FullName + " - " + MethodBase.GetCurrentMethod().Name + " " +
        $"- Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");

            var task = await _repository.GetTask(command.TaskId);
            // Example: assignees [a,b,c] and emailed [b,d] give createUsers [a,c] and deleteUsers
            // [d].
            var createUsers = task.Assignees.Where(x => !task.EmailSentAssignees.Contains(x)).ToArray();
            var deleteUsers = task.EmailSentAssignees.Where(x => !task.Assignees.Contains(x)).ToArray();

            await _service.ProccessSendEmail(createUsers, deleteUsers, task);

            // Recording the assignees after the send means the next run sees only later changes;
            // the returned bool is the repository update result.
            task.EmailSentAssignees = task.Assignees;
            return await _repository.UpdateTask(task);
        }
    }
}
