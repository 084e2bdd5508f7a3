/*
 * Requires an Event's name, order id, location, attendee count and booking date and time to be
 * non-null and non-empty, and its public flag to be non-null. Each field is its own rule, so every
 * missing field is reported together.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator;

public class TorveraEventValidator : AbstractValidator<Event>
{
    public TorveraEventValidator()
    {
        RuleFor(x => x.Name)
            .NotNull().NotEmpty();
        RuleFor(x => x.IsPublicEvent)
            .NotNull();
        RuleFor(x => x.OrderId)
            .NotNull().NotEmpty();
        RuleFor(x => x.Location)
            .NotNull().NotEmpty();
        RuleFor(x => x.TotalAttendees)
            .NotNull().NotEmpty();
        RuleFor(x => x.DateOfBooking)
            .NotNull().NotEmpty();
        RuleFor(x => x.TimeOfBooking)
            .NotNull().NotEmpty();
    }
}
