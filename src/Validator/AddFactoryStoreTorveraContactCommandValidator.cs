/*
 * Builds the FluentValidation rule set for a factory-store contact command: it checks the
 * customer, billing and shipping fields, the order id and the date, and hands each product to the
 * injected product validator.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    /// <summary>
    /// The customer fields follow the participant rules, and the address fields the handler trims
    /// must not be null; the order needs an id, a date and valid products.
    /// </summary>
    public class AddFactoryStoreTorveraContactCommandValidator : AbstractValidator<AddFactoryStoreTorveraContactCommand>
    {
        public AddFactoryStoreTorveraContactCommandValidator(TorveraProductValidator productValidator)
        {
            RuleFor(x => x.Salutation).NotNull();
            RuleFor(x => x.FirstName).NotNull();
            RuleFor(x => x.LastName).NotNull();
            // NotEmpty on a string also fails for an empty or whitespace-only value, which the
            // NotNull-only rules below let through.
            RuleFor(x => x.Email).NotNull().NotEmpty();
            RuleFor(x => x.Phone).NotNull();
            RuleFor(x => x.Shop).NotNull().NotEmpty();
            RuleFor(x => x.JoinedFrom).NotNull().NotEmpty();
            RuleFor(x => x.BillingAddressLine).NotNull();
            RuleFor(x => x.BillingStreet).NotNull();
            RuleFor(x => x.BillingCity).NotNull();
            RuleFor(x => x.BillingState).NotNull();
            RuleFor(x => x.BillingPostalCode).NotNull();
            RuleFor(x => x.BillingCountry).NotNull();
            RuleFor(x => x.ShippingAddressLine).NotNull();
            RuleFor(x => x.ShippingStreet).NotNull();
            RuleFor(x => x.ShippingCity).NotNull();
            RuleFor(x => x.ShippingState).NotNull();
            RuleFor(x => x.ShippingPostalCode).NotNull();
            RuleFor(x => x.ShippingCountry).NotNull();
            // GreaterThan(0) rejects both 0 and negative ids.
            RuleFor(x => x.OrderId).GreaterThan(0);
            RuleFor(x => x.Date).NotNull().NotEmpty();
            RuleFor(x => x.Products).NotNull();
            // RuleForEach finds nothing to check when Products is null, so only the rule above
            // reports a missing list; an empty list passes both rules.
            RuleForEach(x => x.Products).SetValidator(productValidator);
        }
    }
}
