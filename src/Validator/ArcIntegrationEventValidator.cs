/*
 * Validates ArcIntegrationEvent: the three identifying strings must be non-null and non-empty,
 * while SecurityContext and Payload only need to exist.
 */
using FluentValidation;
using DalsalixBlocks.Integration.Driver.Entities;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class ArcIntegrationEventValidator : AbstractValidator<ArcIntegrationEvent>
    {
        public ArcIntegrationEventValidator()
        {
            RuleFor(x => x.CorrelationId).NotNull().NotEmpty();
            RuleFor(x => x.EventName).NotNull().NotEmpty();
            RuleFor(x => x.SourceName).NotNull().NotEmpty();
            // NotNull alone, so any non-null context passes whatever its contents.
            RuleFor(x => x.SecurityContext).NotNull();
            RuleFor(x => x.Payload).NotNull();
        }
    }
}
