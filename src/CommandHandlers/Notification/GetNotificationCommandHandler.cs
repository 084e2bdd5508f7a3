/*
 * Fetches one notification by passing the whole command to the repository. When the repository
 * returns null, the handler answers with a response whose Notification is null and whose Errors
 * hold a single "Item not found" failure on ItemId. Otherwise it returns the notification with no
 * errors set.
 */
using System.Reflection;
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Notification;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Notification;

public class GetNotificationCommandHandler : ICommandHandler<GetNotificationCommand, GetNotificationResponse>
{
    private readonly ILogger<GetNotificationCommandHandler> _logger;
    private readonly INotificationRepository _repository;

    public GetNotificationCommandHandler(ILogger<GetNotificationCommandHandler> logger, INotificationRepository repository)
    {
        _logger = logger;
        _repository = repository;
    }
    public async Task<GetNotificationResponse> HandleAsync(GetNotificationCommand command)
    {
        // The full command is serialized into the log on every call.
        _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
        var arcNotification = await _repository.GetNotification(command);

        // A missing item is reported through Errors rather than by throwing, so callers must check
        // Errors before using Notification.
        if (arcNotification == null)
        {
            var errors = new ValidationResult(new List<ValidationFailure> { new ValidationFailure("ItemId", "Item not found") });
            return new GetNotificationResponse { Notification = null, Errors = errors };
        }

        return new GetNotificationResponse{ Notification = arcNotification };
    }
}
