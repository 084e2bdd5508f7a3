/*
 * Validates a participant record. Email, Shop and JoinedFrom must hold content. Every other listed
 * field only has to be present, so it may still be empty.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class TorveraParticipantValidator : AbstractValidator<Participant>
    {
        public TorveraParticipantValidator()
        {
            // NotNull alone lets an empty string pass. Salutation, the name fields, Phone and the
            // billing fields can therefore be "" but not null.
            RuleFor(x => x.Salutation).NotNull();
            RuleFor(x => x.FirstName).NotNull();
            RuleFor(x => x.LastName).NotNull();
            // NotEmpty additionally rejects empty and whitespace-only strings, so an Email of ""
            // or " " fails.
            RuleFor(x => x.Email).NotNull().NotEmpty();
            RuleFor(x => x.Phone).NotNull();
            RuleFor(x => x.DateOfBirth).NotNull();
            RuleFor(x => x.BillingAddressLine).NotNull();
            RuleFor(x => x.BillingStreet).NotNull();
            RuleFor(x => x.BillingCity).NotNull();
            RuleFor(x => x.BillingState).NotNull();
            RuleFor(x => x.BillingPostalCode).NotNull();
            RuleFor(x => x.BillingCountry).NotNull();
            RuleFor(x => x.Tags).NotNull();
            RuleFor(x => x.Shop).NotNull().NotEmpty();
            RuleFor(x => x.JoinedFrom).NotNull().NotEmpty();
            RuleFor(x => x.IsDoubleOptIn).NotNull();
        }
    }
}
