/*
 * Reads and writes task-board data in the current tenant's MongoDB database: task configs, tasks,
 * persons, users, role maps and email templates. Each method asks the security context provider
 * for the caller's tenant, opens that tenant's data context and picks a collection named after the
 * entity type plus an s, such as ArcTasks. Each method then runs a single find or update with an
 * equality or In filter. Writes return either a constant true or the driver's acknowledgment,
 * never a match count.
 */
using MongoDB.Driver;
using Dalsalix.Blocks.Business.Signature.Services.Commands.TaskBoard;
using Dalsalix.Blocks.Business.Signature.Services.DataContext;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcTask;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.DataContext
{
    public class TaskBoardRepository : Dalsalix.Blocks.Business.Signature.Services.Repositories.ITaskBoardRepository
    {
        private readonly IBlocksMongoDbDataContextProvider _blocksMongoDbDataContextProvider;
        private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration;
        /// <summary>
        /// Read fresh in every method, so each query targets whichever tenant the current call
        /// belongs to.
        /// </summary>
        private readonly ISecurityContextProvider _securityContextProvider;

        public TaskBoardRepository(IBlocksMongoDbDataContextProvider blocksMongoDbDataContextProvider, Microsoft.Extensions.Configuration.IConfiguration configuration, ISecurityContextProvider securityContextProvider)
        {
            _blocksMongoDbDataContextProvider = blocksMongoDbDataContextProvider;
            _configuration = configuration;
            _securityContextProvider = securityContextProvider;
        }

        /// <summary>
        /// Looks up one ArcTaskConfig by ItemId; it returns null when no document matches, or the
        /// first one found if several share the id.
        /// </summary>
        public async Task<ArcTaskConfig> GetTaskConfig(string itemId)
        {
            var securityContext = _securityContextProvider.GetSecurityContext();

            var dataContext = _blocksMongoDbDataContextProvider.GetTenantDataContext(securityContext.TenantId);

            var entityCollection = dataContext.GetCollection<ArcTaskConfig>(nameof(ArcTaskConfig) + "s");
            var entityFilter = Builders<ArcTaskConfig>.Filter.Eq(x => x.ItemId, itemId);

            return await entityCollection.Find(entityFilter).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Replaces the whole stored config whose ItemId equals config.ItemId. ReplaceOneAsync
        /// without options does not insert, so a missing id changes nothing, yet the method returns
        /// true regardless of how many documents matched.
        /// </summary>
        public async Task<bool> UpdateTaskConfig(ArcTaskConfig config)
        {
            var securityContext = _securityContextProvider.GetSecurityContext();

            var dataContext = _blocksMongoDbDataContextProvider.GetTenantDataContext(securityContext.TenantId);

            var entityCollection = dataContext.GetCollection<ArcTaskConfig>(nameof(ArcTaskConfig) + "s");
            var entityFilter = Builders<ArcTaskConfig>.Filter.Eq(x => x.ItemId, config.ItemId);

            await entityCollection.ReplaceOneAsync(entityFilter, config);
            return true;
        }

        /// <summary>
        /// Returns every config whose ItemId appears in itemIds. An empty array yields an empty
        /// list, and ids with no document are left out, so the list can be shorter than the input
        /// and its order is not tied to itemIds.
        /// </summary>
        public async Task<List<ArcTaskConfig>> GetTaskConfigsByIds(string[] itemIds)
        {
            var securityContext = _securityContextProvider.GetSecurityContext();

            var dataContext = _blocksMongoDbDataContextProvider.GetTenantDataContext(securityContext.TenantId);

            var entityCollection = dataContext.GetCollection<ArcTaskConfig>(nameof(ArcTaskConfig) + "s");
            var entityFilter = Builders<ArcTaskConfig>.Filter.In(x => x.ItemId, itemIds);

            return await entityCollection.Find(entityFilter).ToListAsync();
        }

        /// <summary>
        /// Matches Person documents by CreatedBy rather than ItemId, so the array holds creator
        /// ids; UpdatePersonRoleForTask uses the same field to find a user's Person.
        /// </summary>
        public async Task<List<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person>> GetPersonsByCreatedBy(string[] itemIds)
        {
            var securityContext = _securityContextProvider.GetSecurityContext();

            var dataContext = _blocksMongoDbDataContextProvider.GetTenantDataContext(securityContext.TenantId);

            var entityCollection = dataContext.GetCollection<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person>(nameof(DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person) + "s");
            var entityFilter = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person>.Filter.In(x => x.CreatedBy, itemIds);

            return await entityCollection.Find(entityFilter).ToListAsync();
        }

        /// <summary>
        /// Returns the ArcTask with this ItemId, or null when it is absent.
        /// </summary>
        public async Task<ArcTask> GetTask(string itemId) {
            var securityContext = _securityContextProvider.GetSecurityContext();

            var dataContext = _blocksMongoDbDataContextProvider.GetTenantDataContext(securityContext.TenantId);

            var entityCollection = dataContext.GetCollection<ArcTask>(nameof(ArcTask) + "s");
            var entityFilter = Builders<ArcTask>.Filter.Eq(x => x.ItemId, itemId);

            return await entityCollection.Find(entityFilter).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Returns every template whose Name and OrganizationId both equal the command's values. A
        /// null in either value matches documents where that field is null or missing.
        /// </summary>
        public async Task<List<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.MailService.EmailTemplate>> GetTaskEmailTemplates(GetTaskEmailTemplateCommand command)
        {
            var securityContext = _securityContextProvider.GetSecurityContext();

            var dataContext = _blocksMongoDbDataContextProvider.GetTenantDataContext(securityContext.TenantId);

            var entityCollection = dataContext.GetCollection<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.MailService.EmailTemplate>(nameof(DalsalixBlocks.Entities.Series.Two.PrimaryEntities.MailService.EmailTemplate) + "s");
            var entityFilter = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.MailService.EmailTemplate>.Filter.Eq(x => x.Name, command.Name)
                             & Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.MailService.EmailTemplate>.Filter.Eq(x => x.OrganizationId, command.OrganizationId);

            return await entityCollection.Find(entityFilter).ToListAsync();
        }

        /// <summary>
        /// Writes only EmailSentAssignees from the given task and ignores its other fields. With
        /// IsUpsert, an unknown ItemId creates a new document holding that id and this one field,
        /// and true is returned in every case.
        /// </summary>
        public async Task<bool> UpdateTask(ArcTask task) {
            var securityContext = _securityContextProvider.GetSecurityContext();
            var dataContext = _blocksMongoDbDataContextProvider.GetTenantDataContext(securityContext.TenantId);
            var entityCollection = dataContext.GetCollection<ArcTask>(nameof(ArcTask) + "s");
            var entityFilter = Builders<ArcTask>.Filter.Eq(x => x.ItemId, task.ItemId);
            var update = Builders<ArcTask>.Update.Set(x => x.EmailSentAssignees, task.EmailSentAssignees);
            await entityCollection.UpdateOneAsync(entityFilter, update, new UpdateOptions() { IsUpsert = true });
            return true;
        }

        /// <summary>
        /// The filter compares OrganizationId with a null local, so it matches documents where the
        /// field is null or missing; the first such document is returned, or null if there is none.
        /// </summary>
        public async Task<ArcTaskConfiguration> GetArcTaskConfigaration()
        {
            var securityContext = _securityContextProvider.GetSecurityContext();
            var dataContext = _blocksMongoDbDataContextProvider.GetTenantDataContext(securityContext.TenantId);
            var entityCollection = dataContext.GetCollection<ArcTaskConfiguration>(nameof(ArcTaskConfiguration) + "s");
            string orgId = null;
             var entityFilter = Builders<ArcTaskConfiguration>.Filter.Eq(x => x.OrganizationId, orgId);
            return await entityCollection.Find(entityFilter).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Filters on the EndDate field by string name, inclusive at both ends, skips Skip matches
        /// and returns at most Limit. Example: Skip 20 with Limit 10 gives matches 21 to 30 in
        /// server order, since no sort is applied. A Limit of 0 means no limit to MongoDB, so an
        /// unset Limit returns every match after the skip.
        /// </summary>
        public async Task<IEnumerable<ArcTask>> GetTasksWithinDateRange(Dalsalix.Blocks.Business.Signature.Services.Commands.Schedule.ScheduledPayload command)
        {
            var securityContext = _securityContextProvider.GetSecurityContext();
            var dataContext = _blocksMongoDbDataContextProvider.GetTenantDataContext(securityContext.TenantId);
            var entityCollection = dataContext.GetCollection<ArcTask>(nameof(ArcTask) + "s");
            var entityFilter = Builders<ArcTask>.Filter.Gte("EndDate",command.StartDate) & Builders<ArcTask>.Filter.Lte("EndDate",command.EndDate);
            return await entityCollection.Find(entityFilter).Skip(command.Skip).Limit(command.Limit).ToListAsync();
        }

        /// <summary>
        /// Overwrites the Roles array on the User whose ItemId is userId. IsAcknowledged reflects
        /// the write concern, not whether a user matched, so an unknown id still returns true when
        /// writes are acknowledged.
        /// </summary>
        public async Task<bool> UpdateUserRoleForTask(string userId, string[] roles)
        {
            var securityContext = _securityContextProvider.GetSecurityContext();

            var dataContext = _blocksMongoDbDataContextProvider.GetTenantDataContext(securityContext.TenantId);

            var entityCollection = dataContext.GetCollection<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User>(nameof(DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User) + "s");
            var entityFilter = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User>.Filter.Eq(x => x.ItemId, userId);
            var update = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User>.Update.Set(x => x.Roles, roles);

            var response = await entityCollection.UpdateOneAsync(entityFilter, update);
            return response.IsAcknowledged;
        }

        /// <summary>
        /// Makes the same Roles overwrite on the Person collection, keyed by CreatedBy;
        /// UpdateOneAsync changes only the first matching Person if several share that creator.
        /// </summary>
        public async Task<bool> UpdatePersonRoleForTask(string userId, string[] roles)
        {
            var securityContext = _securityContextProvider.GetSecurityContext();

            var dataContext = _blocksMongoDbDataContextProvider.GetTenantDataContext(securityContext.TenantId);

            var entityCollection = dataContext.GetCollection<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person>(nameof(DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person) + "s");
            var entityFilter = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person>.Filter.Eq(x => x.CreatedBy, userId);
            var update = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Person>.Update.Set(x => x.Roles, roles);

            var response = await entityCollection.UpdateOneAsync(entityFilter, update);
            return response.IsAcknowledged;
        }

        /// <summary>
        /// Finds the role map where both RoleName and UserId match, taking the first document from
        /// the cursor or null when there is none.
        /// </summary>
        public async Task<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.UserRoleMap> GetUserRoleMapForTask(string roleName, string userId)
        {
            var securityContext = _securityContextProvider.GetSecurityContext();

            var dataContext = _blocksMongoDbDataContextProvider.GetTenantDataContext(securityContext.TenantId);

            var entityCollection = dataContext.GetCollection<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.UserRoleMap>(nameof(DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.UserRoleMap) + "s");
            var entityFilter = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.UserRoleMap>.Filter.Eq(x => x.RoleName, roleName) & Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.UserRoleMap>.Filter.Eq(x => x.UserId, userId);

            return (await entityCollection.FindAsync(entityFilter)).FirstOrDefault();
        }


        /// <summary>
        /// Replaces the Tags array on the role map with this ItemId; as above, the result is the
        /// write acknowledgment, not a match count.
        /// </summary>
        public async Task<bool> UpdateUserRoleMapForTask(string itemId, string[] tags)
        {
            var securityContext = _securityContextProvider.GetSecurityContext();

            var dataContext = _blocksMongoDbDataContextProvider.GetTenantDataContext(securityContext.TenantId);

            var entityCollection = dataContext.GetCollection<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.UserRoleMap>(nameof(DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.UserRoleMap) + "s");
            var entityFilter = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.UserRoleMap>.Filter.Eq(x => x.ItemId, itemId);
            var update = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.UserRoleMap>.Update.Set(x => x.Tags, tags);

            var response = await entityCollection.UpdateOneAsync(entityFilter, update);
            return response.IsAcknowledged;
        }

        /// <summary>
        /// Loads the full matching User documents, then projects each to a UserRole of ItemId and
        /// Roles. Select is deferred, so the mapping runs when the caller enumerates, and ids with
        /// no user are simply absent.
        /// </summary>
        public async Task<IEnumerable<UserRole>> GetUsersRoles(string[] itemIds)
        {
            var securityContext = _securityContextProvider.GetSecurityContext();

            var dataContext = _blocksMongoDbDataContextProvider.GetTenantDataContext(securityContext.TenantId);

            var entityCollection = dataContext.GetCollection<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User>(nameof(DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User) + "s");
            var entityFilter = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User>.Filter.In(x => x.ItemId, itemIds);
            return (await entityCollection.Find(entityFilter).ToListAsync()).Select(x => new UserRole()
            {
                ItemId = x.ItemId,
                Roles = x.Roles
            });
        }
    }
}
