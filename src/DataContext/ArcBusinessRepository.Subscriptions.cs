/*
 * Reads and writes tenant-scoped MongoDB collections for task configurations, users, persons,
 * marketplace subscription records, account deletion requests and campaigns. Most methods resolve
 * a collection named after the entity type plus "s" (for example "Users"), build a filter with
 * Builders and run one query or write, keeping no state between calls. Some pass the security
 * context's TenantId to GetTenantDataContext while others call it without arguments.
 * CreateAccountDeletionRequest calls HasAnyDeletionRequest before inserting, so a new request is
 * refused while one in Requested status exists for the same user.
 */
using MongoDB.Driver;
using MongoDB.Bson;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcTask;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Token;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Token;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.UltimateCampaign;


namespace Dalsalix.Blocks.Business.Signature.Services.DataContext
{
    public partial class ArcBusinessRepository: IArcBusinessRepository
    {
        public async Task<ArcTaskConfig> GetTaskConfigByListId(string listId)
        {
            var securityContext = _securityContextProvider.GetSecurityContext();
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext(securityContext.TenantId).GetCollection<ArcTaskConfig>(typeof(ArcTaskConfig).Name + "s");
            // Matches a config if any element of its BoardList has the given ItemId;
            // FirstOrDefaultAsync returns null when none does.
            var filter = Builders<ArcTaskConfig>.Filter.ElemMatch(x => x.BoardList, l => l.ItemId == listId);


            return await collection.Find(filter).FirstOrDefaultAsync();
        }


        public async Task<List<BsonDocument>> GetEntitiesByIds(List<string> itemIds, string entityName)
        {
            // The collection name comes from the caller, so "Order" reads "Orders" as raw
            // BsonDocuments with no typed mapping.
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<BsonDocument>(entityName + "s");
            // An empty id list matches no documents, giving an empty result.
            var filter = Builders<BsonDocument>.Filter.In("_id", itemIds);
            return (await collection.FindAsync(filter)).ToList();
        }

        public async Task<List<User>> GetUsersByIds(List<string> userIds)
        {
            var userCollection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<User>(typeof(User).Name + "s");
            var userFilter = Builders<User>.Filter.In(x => x.ItemId, userIds);
            return (await userCollection.FindAsync(userFilter)).ToList();
        }
        public async Task<List<Person>> GetPersonsByOrganizationIdAndRoles(string organizationId, List<string> roles)
        {
            var personCollection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<Person>(typeof(Person).Name + "s");
            // A person qualifies only if some entry in OrganizationList has this OrganizationId.
            var personFilter = Builders<Person>.Filter.ElemMatch(x => x.OrganizationList, y => y.OrganizationId.Equals(organizationId));
            if (roles != null && roles.Any())
            {

                // Stored roles carry the organization as a suffix, so role "Admin" for
                // organization "o1" is looked up as "Admin_o1". This builds a new list, leaving
                // the caller's list unchanged. With null or empty roles, only the organization
                // filter applies.
                roles = roles.Select(x => x + "_" + organizationId).ToList();

                // Requires at least one stored role to be in the suffixed list; it is ANDed with
                // the organization match.
                personFilter &= Builders<Person>.Filter.ElemMatch(x => x.Roles, y => roles.Contains(y));

            }
            return (await personCollection.FindAsync(personFilter)).ToList();
        }

        public async Task<bool> SaveRalnovoMarketplaceSubscription(RalnovoMarketplaceAction command)
        {
            var securityContext = _securityContextProvider.GetSecurityContext();
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext(securityContext.TenantId).GetCollection<RalnovoMarketplaceAction>(typeof(RalnovoMarketplaceAction).Name + "s");
            // Always returns true on completion; a failed insert, such as a duplicate ItemId,
            // surfaces as an exception instead.
            await collection.InsertOneAsync(command);
            return true;
        }

        public async Task<bool> UpdateRalnovoMarketplaceSubscription(RalnovoMarketplaceAction command)
        {
            var securityContext = _securityContextProvider.GetSecurityContext();
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext(securityContext.TenantId).GetCollection<RalnovoMarketplaceAction>(typeof(RalnovoMarketplaceAction).Name + "s");
            var filter = Builders<RalnovoMarketplaceAction>.Filter.Eq(x => x.ItemId, command.ItemId);
            // This replaces the whole document matched by ItemId, with no upsert. IsAcknowledged
            // reports the write acknowledgement, not whether a document matched.
            var result = await collection.ReplaceOneAsync(filter, command);
            return result.IsAcknowledged;
        }

        public async Task<RalnovoMarketplaceAction> GetRalnovoMarketplaceSubscription(string customerId, string subscriptionId, string planName, string planId)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<RalnovoMarketplaceAction>(typeof(RalnovoMarketplaceAction).Name + "s");
            // The same customerId must equal both CustomerId and OrganizationId.
            var filter = Builders<RalnovoMarketplaceAction>.Filter
                .Eq(x => x.CustomerId, customerId) &
                Builders<RalnovoMarketplaceAction>.Filter
                .Eq(x => x.OrganizationId, customerId);

            // A blank subscriptionId leaves the subscription out of the filter rather than
            // matching an empty value.
            if (!string.IsNullOrWhiteSpace(subscriptionId))
            {
                filter &= Builders<RalnovoMarketplaceAction>.Filter
                    .Eq(x => x.SubscriptionId, subscriptionId);
            }

            if (!string.IsNullOrWhiteSpace(planId))
            {
                // Plan id and plan name are filtered together, and only when planId is present.
                // For example, planId "p1" with a null planName requires PlanName to be null.
                filter &= Builders<RalnovoMarketplaceAction>.Filter
                    .Eq(x => x.PlanId, planId) &
                    Builders<RalnovoMarketplaceAction>.Filter
                    .Eq(x => x.PlanName, planName);
            }
            return await collection.Find(filter).FirstOrDefaultAsync();
        }

        public async Task<List<RalnovoMarketplaceAction>> GetRalnovoMarketplacesSubscriptionByOrgId(string orgId)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<RalnovoMarketplaceAction>(typeof(RalnovoMarketplaceAction).Name + "s");
            var filter = Builders<RalnovoMarketplaceAction>.Filter
                .Eq(x => x.OrganizationId, orgId) &
                Builders<RalnovoMarketplaceAction>.Filter
                .Eq(x => x.Action, "SubscriptionCreated");
            // Returns only creation events, so an organization's other actions are not included in
            // this list.
            return await collection.Find(filter).ToListAsync();
        }


        public async Task<RalnovoMarketplaceInfo> GetRalnovoMarketplaceAction(RalnovoMarketplaceActionCommand command)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<RalnovoMarketplaceAction>(typeof(RalnovoMarketplaceAction).Name + "s");
            var projection = Builders<RalnovoMarketplaceAction>.Projection.As<RalnovoMarketplaceInfo>();
            // Actions treated as ending a subscription. Records carrying any other action count as
            // live.
            List<string> actions = new() { "SubscriptionCancelled", "SubscriptionSuspended", "SubscriptionTerminated" };

            // No sort is applied, so if several live records exist, which one is returned is not
            // fixed by this query. As<RalnovoMarketplaceInfo> deserializes the matched document
            // into the info type, and null is returned when nothing matches.
            return await collection.Find(x => x.OrganizationId == command.OrganizationId && !actions.Contains(x.Action)).Project(projection).FirstOrDefaultAsync();
        }

        public async Task<DeleteAccountResponse> CreateAccountDeletionRequest(DeleteAccountDto deleteAccountDto) 
        {
            var securityContext = _securityContextProvider.GetSecurityContext();

            var collection = _blocksMongoDbDataContextProvider
                            .GetTenantDataContext()
                            .GetCollection<AccountDeletionRequest>(
                                "AccountDeletionRequests");

            // Returns a failure response instead of throwing, and writes nothing.
            if (HasAnyDeletionRequest(deleteAccountDto.UserId, collection))
            {
                return DeleteAccountResponse.Fail("Exists", "Request already exists for this user");
            }
            // DeletionWaitingTimeInMins of 1440 schedules deletion 24 hours after this moment.
            // CreatedTime below reads the clock separately, so the two may differ slightly.
            var tentativeDeletionTime = DateTime.UtcNow.AddMinutes(deleteAccountDto.DeletionWaitingTimeInMins);
            var requestId = Guid.NewGuid().ToString();
            var request = new AccountDeletionRequest
            {
                ItemId = requestId,
                CreatedTime = DateTime.UtcNow,
                DeletionTime = tentativeDeletionTime,
                RequestedBy = securityContext.UserId,
                Status = DeletionStatus.Requested.ToString(),
                TargetUser = deleteAccountDto.UserId,
                OrganizationId = securityContext.OrganizationId
            };
            await collection.InsertOneAsync(request);
            return DeleteAccountResponse.Success(requestId,tentativeDeletionTime);

        }


        public virtual bool HasAnyDeletionRequest(string userId, IMongoCollection<AccountDeletionRequest> collection)
        {

            var filter = Builders<AccountDeletionRequest>.Filter.Eq(x => x.TargetUser, userId)
                & Builders<AccountDeletionRequest>.Filter.Eq(x => x.Status, DeletionStatus.Requested.ToString());
            // Only requests still in Requested status count, so a user whose earlier request has
            // moved to another status can file a new one. This is a synchronous count run on the
            // calling thread.
            var hasAnyRequest = collection.CountDocuments(filter) > 0;
            return hasAnyRequest;
        }

        public async Task<bool> UpdateArcCampaignAnalytics(string campaignId, string analytics)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcCampaign>(typeof(ArcCampaign).Name + "s");
            var filter = Builders<ArcCampaign>.Filter.Eq(x => x.ItemId, campaignId);
            // The analytics string is written into the campaign's Priority field.
            var update = Builders<ArcCampaign>.Update.Set(x => x.Priority, analytics);
            // Returns true whether or not a campaign with this id exists.
            await collection.UpdateOneAsync(filter, update);
            return true;

        }

    }

}
