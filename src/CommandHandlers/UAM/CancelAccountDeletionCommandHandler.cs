/*
 * Cancels a user's pending account deletion. It looks up the user's deletion request that is still
 * in Requested status and refuses if there is none or its deletion time has passed. Otherwise it
 * marks that request Cancelled, then reactivates the user and drops the scheduled-deletion tag.
 * Handle is a blocking wrapper around HandleAsync.
 */
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.UAM;

public class CancelAccountDeletionCommandHandler : ICommandHandler<CancelAccountDeletionCommand, CommandResponse>
{
    private readonly ILogger<CancelAccountDeletionCommandHandler> _logger;
    private readonly IRepository _repository;

    public CancelAccountDeletionCommandHandler(ILogger<CancelAccountDeletionCommandHandler> logger,
        IRepository repository)
    {
        _logger = logger;
        _repository = repository;
    }

    public CommandResponse Handle(CancelAccountDeletionCommand command)
    {
        // Blocks on the async path through Task.Result, so a failure surfaces wrapped in an
        // AggregateException.
        return HandleAsync(command).Result;
    }

    public async Task<CommandResponse> HandleAsync(CancelAccountDeletionCommand command)
    {
        _logger.LogInformation($"{nameof(CancelAccountDeletionCommandHandler)}... {nameof(HandleAsync)}... entered");

        var deletionRequest = await _repository.GetItemAsync<AccountDeletionRequest>(x =>
            x.TargetUser == command.UserId && x.Status == DeletionStatus.Requested.ToString());

        if (deletionRequest == null)
            return CancelAccountDeletionResponse.Fail("UserId", "No deletion request found for the user");

        // Compared against UtcNow, and equality already counts as expired: if DeletionTime is
        // 12:00 UTC, a call at exactly 12:00 is rejected.
        if (DateTime.UtcNow >= deletionRequest.DeletionTime)
        {
            return CancelAccountDeletionResponse.Fail("InvalidTime", "You can not cancel an expired request");
        }

        if (!deletionRequest.Status.Equals(DeletionStatus.Requested.ToString()))
            return CancelAccountDeletionResponse.Fail("RequestStatus",
                $"You can not cancel a {deletionRequest.Status} request");

        // The filter repeats the lookup predicate rather than using the item id, so every
        // Requested request of this user is set to Cancelled.
        await _repository.UpdateAsync<AccountDeletionRequest>(x =>
            x.TargetUser == command.UserId && x.Status == DeletionStatus.Requested.ToString(), new Dictionary<string, object>
            {
                { "Status", DeletionStatus.Cancelled.ToString() }
            });
        // The user is read first so its tag list can be rebuilt. If the user or its Tags is null,
        // the value passed for Tags is null.
        var user = await _repository.GetItemAsync<User>(x => x.ItemId == command.UserId);
        await _repository.UpdateAsync<User>(x => x.ItemId == command.UserId, new Dictionary<string, object>
        {
            { "Active", true },
            { "Tags", user?.Tags?.Where(x => x != "marked_scheduled_deletion") }
        });

        _logger.LogInformation($"{nameof(CancelAccountDeletionCommandHandler)}... {nameof(HandleAsync)}... finished");

        // Success carries the id of the request that was found.
        return CancelAccountDeletionResponse.Success(deletionRequest.ItemId);
    }
}
