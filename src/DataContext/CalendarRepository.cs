/*
 * Stores and reads calendar configuration documents in the "ArcCalendarConfigs" collection of the
 * current tenant, resolved from the security context's TenantId. Saving either inserts or upserts
 * by ItemId, and reading looks the configuration up by the caller's OrganizationId.
 */
using MongoDB.Driver;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Dalsalix.Arc.Entities.ArcCalendar;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;

namespace Dalsalix.Blocks.Business.Signature.Services.DataContext
{
    public class CalendarRepository : ICalendarRepository
    {
        private readonly IBlocksMongoDbDataContextProvider _blocksMongoDbDataContextProvider;

        private readonly ISecurityContextProvider _securityContextProvider;
        public CalendarRepository(IBlocksMongoDbDataContextProvider blocksMongoDbDataContextProvider, ISecurityContextProvider securityContextProvider)
        {
            _blocksMongoDbDataContextProvider = blocksMongoDbDataContextProvider;
            _securityContextProvider = securityContextProvider;
        }
        public async Task<bool> SaveCalendarConfiguration(ArcCalendarConfig config, bool isUpdate)
        {
            var securityContext = _securityContextProvider.GetSecurityContext();
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext(securityContext.TenantId).GetCollection<ArcCalendarConfig>(typeof(ArcCalendarConfig).Name + "s");
            var filter = Builders<ArcCalendarConfig>.Filter.Eq(x => x.ItemId, config.ItemId);

            if(isUpdate)
            {
                // With IsUpsert set, an update whose ItemId is not found inserts the config, so
                // the update path never reports a missing document.
                var result = await collection.ReplaceOneAsync(filter, config, new ReplaceOptions { IsUpsert = true });
                return result.IsAcknowledged;
            }

            // The insert path returns true on completion, and a duplicate ItemId raises an
            // exception rather than returning false.
            await collection.InsertOneAsync(config);
            return true;

        }

        public async Task<ArcCalendarConfig> GetCalendarConfiguration()
        {
            var securityContext = _securityContextProvider.GetSecurityContext();
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext(securityContext.TenantId).GetCollection<ArcCalendarConfig>(typeof(ArcCalendarConfig).Name + "s");
            // Returns the first configuration of the caller's organization, or null if it has
            // none.
            var filter = Builders<ArcCalendarConfig>.Filter.Eq(x => x.OrganizationId, securityContext.OrganizationId);

            return await collection.Find(filter).FirstOrDefaultAsync();
        }
    }
}
