using MongoDB.Driver;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Notification;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using MongoDB.Bson;
namespace Dalsalix.Blocks.Business.Signature.Services.DataContext
{
    public class NotificationRepository : INotificationRepository
    {
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly IBlocksMongoDbDataContextProvider _blocksMongoDbDataContextProvider;
        public NotificationRepository(
            ISecurityContextProvider securityContextProvider, 
            IBlocksMongoDbDataContextProvider blocksMongoDbDataContextProvider
        )
        {
            this._securityContextProvider = securityContextProvider;
            this._blocksMongoDbDataContextProvider = blocksMongoDbDataContextProvider;
        }

        public async Task<(long TotalCount, IEnumerable<ArcNotification> data)> GetNotifications(NotificationsCommand command)
        {
            var orgId = _securityContextProvider.GetSecurityContext().OrganizationId;
            var userId = _securityContextProvider.GetSecurityContext().UserId;

            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcNotification>($"{nameof(ArcNotification)}s");
            var builder = Builders<ArcNotification>.Filter;
            var filter = builder.Eq(x => x.OrganizationId, orgId) & builder.Eq(x=>x.UserId, userId);
            FindOptions<ArcNotification> options = new()
            {
                Limit = command.Limit,
                Skip = command.Page * command.Limit,
                Sort = Builders<ArcNotification>.Sort.Descending(x => x.CreatedTime),
            };
            var cursor = await collection.FindAsync(filter, options);
            var result = cursor.ToEnumerable();

            var totalCount = await collection.CountDocumentsAsync(filter);

            return (totalCount, result);
        }

        public async Task<bool> InsertNotification(ArcNotification notification)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcNotification>($"{nameof(ArcNotification)}s");
            await collection.InsertOneAsync(notification);
            return true;
        }

        public async Task<bool> SetAllMarkAsRead()
        {
            var orgId = _securityContextProvider.GetSecurityContext().OrganizationId;
            var userId = _securityContextProvider.GetSecurityContext().UserId;
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcNotification>($"{nameof(ArcNotification)}s");
            var filter = Builders<ArcNotification>.Filter.Eq(x => x.OrganizationId, orgId) & Builders<ArcNotification>.Filter.Eq(x => x.UserId, userId) & Builders<ArcNotification>.Filter.Eq(x => x.MarkAsRead, false);
            var update = Builders<ArcNotification>.Update.Set(x => x.MarkAsRead, true);
            var result = await collection.UpdateManyAsync(filter, update);
            return result.IsAcknowledged;
        }

        public async Task<bool> SetMarkAsRead(string itemId)
        {
            var orgId = _securityContextProvider.GetSecurityContext().OrganizationId;
            var userId = _securityContextProvider.GetSecurityContext().UserId;
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcNotification>($"{nameof(ArcNotification)}s");
            var filter = Builders<ArcNotification>.Filter.Eq(x => x.OrganizationId, orgId) & Builders<ArcNotification>.Filter.Eq(x => x.UserId, userId) & Builders<ArcNotification>.Filter.Eq(x => x.ItemId, itemId);
            var update = Builders<ArcNotification>.Update.Set(x => x.MarkAsRead, true);
            var result = await collection.UpdateOneAsync(filter, update);
            return result.IsAcknowledged;
        }

        public async Task<long> GetUnreadNotificationCount()
        {
            var orgId = _securityContextProvider.GetSecurityContext().OrganizationId;
            var userId = _securityContextProvider.GetSecurityContext().UserId;
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcNotification>($"{nameof(ArcNotification)}s");
            var filter = Builders<ArcNotification>.Filter.Eq(x => x.OrganizationId, orgId) & Builders<ArcNotification>.Filter.Eq(x => x.UserId, userId) & Builders<ArcNotification>.Filter.Eq(x => x.MarkAsRead, false);
            var result = await collection.CountDocumentsAsync(filter);
            return result;
        }

        public async Task<ArcNotification> GetNotification(GetNotificationCommand command)
        {
            var orgId = _securityContextProvider.GetSecurityContext().OrganizationId;
            var userId = _securityContextProvider.GetSecurityContext().UserId;
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcNotification>($"{nameof(ArcNotification)}s");
            var filter = Builders<ArcNotification>.Filter.Eq(x => x.OrganizationId, orgId) & Builders<ArcNotification>.Filter.Eq(x => x.UserId, userId) & Builders<ArcNotification>.Filter.Eq(x => x.ItemId, command.ItemId);
            var notification = await collection.Find(filter).FirstOrDefaultAsync();
            
            return notification;
        }

        public async Task<IEnumerable<string>> GetUserIds(string orgId)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<Person>($"{nameof(Person)}s");
            var filter = Builders<Person>.Filter.ElemMatch(x => x.OrganizationList, o => o.OrganizationId == orgId && o.Role == "companyadmin");
            var res = await collection.Find(filter).ToListAsync();
            return res.Select(x => x.CreatedBy);
        }
    } 
}
