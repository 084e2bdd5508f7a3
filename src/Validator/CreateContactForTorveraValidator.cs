/*
 * Declares FluentValidation rules for the contact-creation command. Most fields only need a
 * non-null value, while Email, StoreId, WebsiteId and CreatedIn must also be non-empty. A second
 * group of rules requires a name or contact field to be filled when the other three are all empty.
 */
using FluentValidation;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class CreateContactForTorveraValidator : AbstractValidator<Commands.CreateContactForTorveraCommand>
    {

        public CreateContactForTorveraValidator()
        {
            // NotNull alone lets an empty string pass, so these fields may be blank as long as
            // they are present.
            RuleFor(x => x.Salutation).NotNull();
            RuleFor(x => x.FirstName).NotNull();
            RuleFor(x => x.LastName).NotNull();
            RuleFor(x => x.CompanyName).NotNull();
            RuleFor(x => x.Email).NotNull().NotEmpty();
            RuleFor(x => x.PhoneNumber).NotNull();
            RuleFor(x => x.AddressLine).NotNull();
            RuleFor(x => x.City).NotNull();
            RuleFor(x => x.PostalCode).NotNull();
            RuleFor(x => x.Country).NotNull();
            RuleFor(x => x.Subject).NotNull();
            RuleFor(x => x.Message).NotNull();
            RuleFor(x => x.CreatedDate).NotNull();
            RuleFor(x => x.DateOfBirth).NotNull();
            RuleFor(x => x.StoreId).NotNull().NotEmpty();
            RuleFor(x => x.WebsiteId).NotNull().NotEmpty();
            RuleFor(x => x.CreatedIn).NotNull().NotEmpty();

            // Each of these four rules applies only when the other three of FirstName, LastName,
            // Email and PhoneNumber are null or empty. For example, with LastName, Email and
            // PhoneNumber all empty, FirstName must be non-empty.
            RuleFor(x => x.FirstName).NotNull().NotEmpty()
                .When(x => string.IsNullOrEmpty(x.LastName) && string.IsNullOrEmpty(x.Email) && string.IsNullOrEmpty(x.PhoneNumber));

            RuleFor(x => x.LastName).NotNull().NotEmpty()
                .When(x => string.IsNullOrEmpty(x.FirstName) && string.IsNullOrEmpty(x.Email) && string.IsNullOrEmpty(x.PhoneNumber));

            RuleFor(x => x.Email).NotNull().NotEmpty()
                .When(x => string.IsNullOrEmpty(x.FirstName) && string.IsNullOrEmpty(x.LastName) && string.IsNullOrEmpty(x.PhoneNumber));

            RuleFor(x => x.PhoneNumber).NotNull().NotEmpty()
                .When(x => string.IsNullOrEmpty(x.FirstName) && string.IsNullOrEmpty(x.LastName) && string.IsNullOrEmpty(x.Email));

        }
    }
}
