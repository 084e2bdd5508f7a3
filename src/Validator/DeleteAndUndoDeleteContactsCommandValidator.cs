/*
 * Requires the delete-contacts command to carry a non-null, non-empty LeadIds collection.
 */
using FluentValidation;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class DeleteAndUndoDeleteContactsCommandValidator : AbstractValidator<Commands.DeleteContactsCommand>
    {
        public DeleteAndUndoDeleteContactsCommandValidator()
        {
            RuleFor(x => x.LeadIds).NotNull().NotEmpty();
        }
    }
}
