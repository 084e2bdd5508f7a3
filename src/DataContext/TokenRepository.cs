/*
 * Reads and updates tenant MongoDB collections for an app sign-up flow: SSO configurations,
 * organizations, country data and sign-up records from an external source. The SSO and
 * organization lookups take an explicit tenant id, while the rest use the current tenant's data
 * context. Sign-up records are written by an upsert keyed on ItemId and then moved through states
 * by setting the IsDeclainedByUser, IsDeclainedByExpiration and IsPaymentCompleted flags. Each
 * update also stamps LastUpdateDate with local time, and each collection name is the entity type
 * name plus "s".
 */
using MongoDB.Driver;
using Newtonsoft.Json;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;


namespace Dalsalix.Blocks.Business.Signature.Services.DataContext
{
    public class TokenRepository : ITokenRepository
    {
        private readonly IBlocksMongoDbDataContextProvider _blocksMongoDbDataContextProvider;
        private readonly ILogger<TokenRepository> _logger;
        private readonly ISecurityContextProvider _securityContextProvider;

        public TokenRepository(
            IBlocksMongoDbDataContextProvider blocksMongoDbDataContextProvider,
            ILogger<TokenRepository> logger,ISecurityContextProvider securityContextProvider)
        {
            _blocksMongoDbDataContextProvider = blocksMongoDbDataContextProvider;
            _logger = logger;
            _securityContextProvider = securityContextProvider;
        }

        /// <summary>
        /// Queries the given tenant's data context rather than the current one and returns null
        /// when no configuration has this ItemId.
        /// </summary>
        public async Task<SsoConfiguration> GetDalsalixAppSsoConfiguration(string itemId, string tenantId)
        {
            return await _blocksMongoDbDataContextProvider.GetTenantDataContext(tenantId)
                .GetCollection<SsoConfiguration>(nameof(SsoConfiguration) + "s").Find(x => x.ItemId == itemId)
                .FirstOrDefaultAsync();
        }

        public async Task<ArcCompany> GetOrganization(string organizationId, string tenantId)
        {
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext(tenantId)
                .GetCollection<ArcCompany>(nameof(ArcCompany) + "s").FindAsync(x => x.ItemId == organizationId)).FirstOrDefault();
        }

        /// <summary>
        /// Returns the first record whose Email is exactly equal, or null; with several matches no
        /// sort decides which comes first.
        /// </summary>
        public async Task<SignupToDalsalixAppFromExteranlSource> GetSignupToDalsalixAppFromExteranlSource(string email)
        {
            return await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<SignupToDalsalixAppFromExteranlSource>(nameof(SignupToDalsalixAppFromExteranlSource) + "s").Find(x => x.Email == email)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// A record with the same ItemId is replaced whole, otherwise the payload is inserted. The
        /// result only says the server acknowledged the write, not which of the two happened.
        /// </summary>
        public async Task<bool> SaveSignupToDalsalixAppFromExteranlSource(SignupToDalsalixAppFromExteranlSource payload)
        {
            var result=await  _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<SignupToDalsalixAppFromExteranlSource>(nameof(SignupToDalsalixAppFromExteranlSource) + "s")
                .ReplaceOneAsync(x=>x.ItemId==payload.ItemId,payload,new ReplaceOptions{IsUpsert=true});
            return result.IsAcknowledged;
        }

        public async Task<SignupToDalsalixAppFromExteranlSource> GetSignupToDalsalixAppFromExteranlSourceById(string itemId)
        {
            return await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<SignupToDalsalixAppFromExteranlSource>(nameof(SignupToDalsalixAppFromExteranlSource) + "s").Find(x => x.ItemId == itemId)
                .FirstOrDefaultAsync();
        }

        public async Task<CountryInfo> GetCountryInfo(string code)
        {
            return await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<CountryInfo>(nameof(CountryInfo) + "s").Find(x => x.Code==code)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Also records the current user from the security context as LastUpdatedBy. The returned
        /// IsModifiedCountAvailable reflects whether the server reported a modified count, not
        /// whether a record with this ItemId existed.
        /// </summary>
        public async Task<bool> UpdateIsDeclainedByUser(string itemId)
        {
            var updated=  Builders<SignupToDalsalixAppFromExteranlSource>.Update.Set(x => x.IsDeclainedByUser, true).Set(x=>x.LastUpdateDate,DateTime.Now).Set(x=>x.LastUpdatedBy,_securityContextProvider.GetSecurityContext().UserId);
            var result = await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<SignupToDalsalixAppFromExteranlSource>(nameof(SignupToDalsalixAppFromExteranlSource) + "s").UpdateOneAsync(x => x.ItemId == itemId, updated);
            return result.IsModifiedCountAvailable;
        }

        /// <summary>
        /// Expires open sign-ups created at or before date, where open means not declined by user
        /// or expiration and not paid. For example, a record created a day before the cutoff with
        /// all three flags false matches, while a paid one does not. UpdateOneAsync changes at most
        /// one record per call.
        /// </summary>
        public async Task<bool> UpdateSignupToDalsalixAppFromExteranlSource(DateTime date)
        {
          var filter=Builders<SignupToDalsalixAppFromExteranlSource>.Filter.Lte(x=>x.CreateDate,date) 
                  & Builders<SignupToDalsalixAppFromExteranlSource>.Filter.Eq(x=>x.IsDeclainedByExpiration,false) 
                  & Builders<SignupToDalsalixAppFromExteranlSource>.Filter.Eq(x=>x.IsDeclainedByUser,false)
                  & Builders<SignupToDalsalixAppFromExteranlSource>.Filter.Eq(x=>x.IsPaymentCompleted,false);
          var updated=  Builders<SignupToDalsalixAppFromExteranlSource>.Update.Set(x => x.IsDeclainedByExpiration, true).Set(x=>x.LastUpdateDate,DateTime.Now);
          var result = await  _blocksMongoDbDataContextProvider.GetTenantDataContext()
              .GetCollection<SignupToDalsalixAppFromExteranlSource>(nameof(SignupToDalsalixAppFromExteranlSource) + "s").UpdateOneAsync(filter,updated);
          return result.IsModifiedCountAvailable;
        }

        /// <summary>
        /// Matches a record whose Command.PackageDetails has at least one element with an ItemId in
        /// packageIds and sets IsPaymentCompleted to value; only the first match changes, and an
        /// empty list matches nothing.
        /// </summary>
        public async Task<bool> UpdateSignupToDalsalixAppFromExteranlSourcePayment(List<string> packageIds,bool value)
        {
            var filter=Builders<SignupToDalsalixAppFromExteranlSource>.Filter.ElemMatch(x=>x.Command.PackageDetails,x=>packageIds.Contains(x.ItemId));
            var updated=  Builders<SignupToDalsalixAppFromExteranlSource>.Update.Set(x => x.IsPaymentCompleted, value).Set(x=>x.LastUpdateDate,DateTime.Now);
            var result = await  _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<SignupToDalsalixAppFromExteranlSource>(nameof(SignupToDalsalixAppFromExteranlSource) + "s").UpdateOneAsync(filter,updated);
            return result.IsModifiedCountAvailable;
        }

        
    }
}
