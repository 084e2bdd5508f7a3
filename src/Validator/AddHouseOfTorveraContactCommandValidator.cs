using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    /// <summary>
    /// A booking needs its event and at least one participant; each is checked by its own
    /// validator.
    /// </summary>
    public class AddHouseOfTorveraContactCommandValidator : AbstractValidator<AddHouseOfTorveraContactCommand>
    {
        public AddHouseOfTorveraContactCommandValidator(TorveraEventValidator eventValidator, TorveraParticipantValidator participantValidator)
        {
            RuleFor(x => x.Event).NotNull().SetValidator(eventValidator);
            RuleFor(x => x.Participants).NotNull().NotEmpty();
            RuleForEach(x => x.Participants).SetValidator(participantValidator);
        }
    }
}
