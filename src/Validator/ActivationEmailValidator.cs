/*
 * Validates an activation email command by requiring a non-null, non-empty UserId. The repository
 * and security context it receives are stored, but its single rule does not use them.
 */
using FluentValidation;

using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;

using DalsalixBlocks.Genesis.Framework.Infrastructure;


namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class ActivationEmailValidator : AbstractValidator<ActivationEmailCommand>
    {
        private readonly IArcBusinessRepository _arcBusinessRepository;
        private readonly ISecurityContextProvider _securityContextProvider;
        public ActivationEmailValidator(IArcBusinessRepository arcBusinessRepository, ISecurityContextProvider securityContextProvider)
        {
            _arcBusinessRepository = arcBusinessRepository;
            _securityContextProvider = securityContextProvider;

            // Stop ends the chain at the first failure, so a null UserId reports only the NotNull
            // failure with its default text. WithMessage sets the text for the NotEmpty check
            // only.
            RuleFor(command => command.UserId)
                .Cascade(CascadeMode.Stop)
                .NotNull()
                .NotEmpty()
                .WithMessage("This action is not possible");
        }
    }
}
