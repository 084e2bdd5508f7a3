/*
 * Checks that a send-email command names a task the task board repository can find. Because the
 * rule uses MustAsync, the validator has to be run through ValidateAsync.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands.TaskBoard;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using System.Threading;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class SendEamilToMembersValidator: AbstractValidator<SendEamilToMembersCommand>
    {
        private readonly IArcBusinessRepository _repository;
        private readonly ITaskBoardRepository _taskBoardRepository;
        public SendEamilToMembersValidator(IArcBusinessRepository repository, ITaskBoardRepository taskBoardRepository)
        {
            _repository = repository;
            _taskBoardRepository = taskBoardRepository;

            RuleFor(x => x.TaskId)
             .NotNull()
             .NotEmpty()
             .MustAsync(async (taskId, cancellation) =>
             {
                  return await BeAnExistingTask(taskId, cancellation);
             })
             .WithMessage("Task does not exist");
        }

        /// <summary>
        /// A non-null result from GetTask counts as an existing task; null makes the rule fail with
        /// "Task does not exist".
        /// </summary>
        private async Task<bool> BeAnExistingTask(string taskId, CancellationToken cancellationToken)
        {
            var task = await _taskBoardRepository.GetTask(taskId);
            return task != null;
        }
    }
}
