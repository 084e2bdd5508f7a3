/*
 * Accepts an unset-signatories request only for a person, looked up by email, whose record was
 * created within the last 15 seconds. PersonId must also be present.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands.TenDays;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator.TenDays;

public class UnSetSignatoriesValidator : AbstractValidator<UnSetSignatoriesCommand>
{
    private readonly IArcBusinessRepository _arcBusinessRepository;
    private readonly ISecurityContextProvider _securityContextProvider;

    public UnSetSignatoriesValidator(IArcBusinessRepository arcBusinessRepository, ISecurityContextProvider securityContextProvider)
    {
        _arcBusinessRepository = arcBusinessRepository;
        _securityContextProvider = securityContextProvider;

        RuleFor(x => x.PersonId).NotNull().NotEmpty();
        // No custom message is set, so a failure here shows FluentValidation's default message for
        // the rule.
        RuleFor(x => x.PersonEmail).NotNull().NotEmpty().MustAsync(CreatedVeryRecently);
    }

    private async Task<bool> CreatedVeryRecently(string personEmail, CancellationToken cancellationToken)
    {
        var person = await _arcBusinessRepository.GetPersonByEmailAsync(personEmail);
        if (person == null)
        {
            return false;
        }

        // Elapsed time is measured against the current UTC clock: a person created 10 seconds ago
        // passes, and one created exactly 15 seconds ago fails.
        if (DateTime.UtcNow.Subtract(person.CreateDate).TotalSeconds < 15)
        {
            return true;
        }
        return false;
    }
}
