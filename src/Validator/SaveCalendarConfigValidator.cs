/*
 * Requires ItemId and DefaultDuration on SaveCalendarConfigCommand; NotEmpty rejects the type's
 * default value as well as null, so a default DefaultDuration fails.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class SaveCalendarConfigValidator : AbstractValidator<SaveCalendarConfigCommand>
        {
        public SaveCalendarConfigValidator()
        {
            RuleFor(x => x.ItemId).NotNull().NotEmpty();
            RuleFor(x => x.DefaultDuration).NotNull().NotEmpty();
        }
    }
}
