using Dalsalix.Blocks.Business.Signature.Services.Entities;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Notification;

/// <summary>
/// One page of the caller's notifications; Page is zero-based.
/// </summary>
public class NotificationsCommand
{
    public int Page { get; set; }
    public int Limit { get; set; }
}

public class GetNotificationCommand
{
    public string ItemId { get; set; }
}

/// <summary>
/// Notification is null when the caller has no notification with the given id.
/// </summary>
public class GetNotificationResponse : CommandResponse
{
    public ArcNotification Notification { get; set; }
}
