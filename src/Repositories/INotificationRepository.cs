/*
 * Defines asynchronous notification storage: inserting an ArcNotification, counting unread
 * notifications with no argument, fetching one by command and listing an organization's user ids.
 */
using Dalsalix.Blocks.Business.Signature.Services.Commands.Notification;
using Dalsalix.Blocks.Business.Signature.Services.Entities;

namespace Dalsalix.Blocks.Business.Signature.Services.Repositories
{
    public interface INotificationRepository
    {
        Task<bool> InsertNotification(ArcNotification notification);
        Task<long> GetUnreadNotificationCount();
        Task<ArcNotification> GetNotification(GetNotificationCommand command);
        Task<IEnumerable<string>> GetUserIds(string orgId);
    }
}
