/*
 * Rejects an onboarding subscription command unless each of its six listed fields has a value. A
 * null field fails both NotNull and NotEmpty, so under the default cascade it yields two errors.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Token;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator;

public class OnboardingSubscriptionValidator : AbstractValidator<OnboardingSubscriptionCommand>
{
    public OnboardingSubscriptionValidator()
    {
        RuleFor(x => x.customerId).NotNull().NotEmpty();
        RuleFor(x => x.customerName).NotNull().NotEmpty();
        RuleFor(x => x.initiatedById).NotNull().NotEmpty();
        RuleFor(x => x.initiatedByName).NotNull().NotEmpty();
        RuleFor(x => x.initiatedByEmail).NotNull().NotEmpty();
        RuleFor(x => x.action).NotNull().NotEmpty();
    }
}
