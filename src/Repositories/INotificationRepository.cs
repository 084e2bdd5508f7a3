using Dalsalix.Blocks.Business.Signature.Services.Commands.Notification;
using Dalsalix.Blocks.Business.Signature.Services.Entities;

namespace Dalsalix.Blocks.Business.Signature.Services.Repositories
{
    public interface INotificationRepository
    {
        Task<(long TotalCount, IEnumerable<ArcNotification> data)> GetNotifications(NotificationsCommand command);
        Task<bool> InsertNotification(ArcNotification notification);
        Task<bool> SetAllMarkAsRead();
        Task<bool> SetMarkAsRead(string itemId);
        Task<long> GetUnreadNotificationCount();
        Task<ArcNotification> GetNotification(GetNotificationCommand command);
        Task<IEnumerable<string>> GetUserIds(string orgId);
    }
}
