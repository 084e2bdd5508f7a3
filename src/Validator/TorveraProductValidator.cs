/*
 * Validates a product line. It requires a name and sets numeric floors for id, quantity, price and
 * discount.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class TorveraProductValidator : AbstractValidator<Product>
    {
        public TorveraProductValidator()
        {
            RuleFor(x => x.ProductName).NotNull().NotEmpty();
            // Zero passes for ProductId and Discount. Quantity and UnitPrice must be strictly
            // positive, so a quantity of 0 fails while a discount of 0 passes.
            RuleFor(x => x.ProductId).GreaterThanOrEqualTo(0);
            RuleFor(x => x.Quantity).GreaterThan(0);
            RuleFor(x => x.UnitPrice).GreaterThan(0);
            RuleFor(x => x.Discount).GreaterThanOrEqualTo(0);
        }
    }
}
