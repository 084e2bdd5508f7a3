/*
 * Checks a user role change by requiring a user id that the request repository reports as
 * existing. The check is asynchronous, so this validator must be run through ValidateAsync.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;

namespace Dalsalix.Blocks.Business.Signature.Services.Validator;

public class UpdateUserRoleValidator : AbstractValidator<UpdateUserRoleCommand>
{
    private readonly IRequestRepository _requestRepository;

    public UpdateUserRoleValidator(IRequestRepository requestRepository)
    {
        _requestRepository = requestRepository;

        RuleFor(x => x.UserId)
            .NotNull()
            .NotEmpty()
            .MustAsync(IsUserExist)
            .WithMessage("User not found or your are not allowed to change");
    }

    /// <summary>
    /// Passes the id to the repository lookup and returns its answer. The cancellation token is
    /// accepted to fit the MustAsync signature.
    /// </summary>
    private async Task<bool> IsUserExist(string userId, CancellationToken cancellationToken) =>
        await _requestRepository.CheckIfThePersonExistByUserId(userId);
}
