/*
 * Requires the board id, item id, name and serial of a task list update. Each must be non-null,
 * and strings must not be empty or whitespace. Other types must not hold their default value.
 */
#region

using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands.TaskBoard;

#endregion

namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class UpdateTaskListValidator : AbstractValidator<UpdateTaskListCommand>
    {
        public UpdateTaskListValidator()
        {
            RuleFor(x => x.BoardId).NotNull().NotEmpty();
            RuleFor(y => y.ItemId).NotNull().NotEmpty();
            RuleFor(z => z.Name).NotNull().NotEmpty();
            RuleFor(z => z.Serial).NotNull().NotEmpty();
        }
    }
}
