/*
 * Validates a deactivate-user command. UserId must be non-null and non-empty, and the request
 * repository must report that a person exists for it; otherwise the error reads "User not found".
 */
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using FluentValidation;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator
{
    public class DeactivateUserValidator : AbstractValidator<Commands.UAM.DeactivateUserCommand>
    {
        private readonly IRequestRepository _requestRepository;

        public DeactivateUserValidator(IRequestRepository requestRepository)
        {
            _requestRepository = requestRepository;

            RuleFor(x => x.UserId)
                .NotNull()
                .NotEmpty()
                .MustAsync(IsUserExist).WithMessage("User not found");
        }

        /// <summary>
        /// Awaits the repository lookup and returns its result directly; the cancellation token is
        /// not passed on.
        /// </summary>
        private async Task<bool> IsUserExist(string? userId, CancellationToken cancellationToken)
        {
            return await _requestRepository.CheckIfThePersonExistByUserId(userId);
        }
    }
}
