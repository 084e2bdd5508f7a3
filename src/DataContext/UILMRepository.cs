/*
 * Stores and queries ArcUILMConfig records in a collection named "ArcUILMConfigs" in the current
 * tenant's MongoDB database, taking the tenant from the security context on each call. Every
 * method except CreateUILMConfig also filters on the caller's OrganizationId, so reads, updates
 * and deletes only touch that organization's records. Create inserts the given object as it is.
 * Update first checks that a match exists and then overwrites a fixed set of fields. The list
 * query narrows the organization filter by optional exact name and site values and then sorts.
 */
using MongoDB.Driver;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.DataContext
{
 public class UILMRepository : IUILMRepository
 {
     private readonly IBlocksMongoDbDataContextProvider _blocksMongoDbDataContextProvider;
     private readonly ISecurityContextProvider _securityContextProvider;

     public UILMRepository(IBlocksMongoDbDataContextProvider blocksMongoDbDataContextProvider, ISecurityContextProvider securityContextProvider)
     {
         _blocksMongoDbDataContextProvider = blocksMongoDbDataContextProvider;
         _securityContextProvider = securityContextProvider;
     }

     public async Task<bool> CreateUILMConfig(ArcUILMConfig command)
     {
         var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext(_securityContextProvider.GetSecurityContext().TenantId)
                                                            .GetCollection<ArcUILMConfig>(nameof(ArcUILMConfig) + "s");

         // The command is stored as given, and OrganizationId is not filled in from the security
         // context here. The caller must set it, or the record will not match the organization
         // filter used by the other methods.
         await collection.InsertOneAsync(command);

         // Reaching this line means the insert finished; a failed insert ends in an exception, not
         // false.
         return true;
     }

     public async Task<bool> UpdateUILMConfig(UpdateUILMConfigCommand command)
     {
         // The organization comes from the caller's security context, not from the command, so a
         // command id that belongs to another organization finds nothing.
         var organizationId = _securityContextProvider.GetSecurityContext().OrganizationId;

         var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext(_securityContextProvider.GetSecurityContext().TenantId)
                                                            .GetCollection<ArcUILMConfig>(nameof(ArcUILMConfig) + "s");

         var filter = Builders<ArcUILMConfig>.Filter.Eq(x => x.ItemId, command.ItemId) & Builders<ArcUILMConfig>.Filter.Eq(x => x.OrganizationId, organizationId);

         var searchResult = collection.Find(filter);

         // The update only runs if a match exists; otherwise the method returns false and writes
         // nothing.
         if (await searchResult.FirstOrDefaultAsync() is not null)
         {
             // Only these fields are overwritten, and ItemId and OrganizationId keep their stored
             // values. Null values in the command are written as null, not skipped.
             // lastUpdatedDate uses the server's local clock.
             var updateDefinition = Builders<ArcUILMConfig>.Update.Set(x => x.TokenUrl, command.TokenUrl)
                                                             .Set(x => x.SiteName, command.SiteName)
                                                             .Set(x => x.Name, command.Name)
                                                             .Set(x => x.LogoId, command.LogoId)
                                                             .Set(x => x.LogoUrl, command.LogoUrl)
                                                             .Set(x => x.ClientId, command.ClientId)
                                                             .Set(x => x.ClientSecret, command.ClientSecret)
                                                             .Set(x => x.Webhook, command.Webhook)                                                           
                                                             .Set(x => x.lastUpdatedDate, DateTime.Now);

             // The upsert flag only takes effect if the record is gone by now; a new document
             // would then be inserted with the filter's ItemId and OrganizationId plus the fields
             // set above.
             await collection.UpdateOneAsync(filter, updateDefinition, new UpdateOptions { IsUpsert = true });
             return true;
         }
         return false;

     }

     public async Task<ArcUILMConfig> GetArcUILMConfig(string itemId)
     {
         var organizationId = _securityContextProvider.GetSecurityContext().OrganizationId;

         var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext(_securityContextProvider.GetSecurityContext().TenantId)
                                                            .GetCollection<ArcUILMConfig>(nameof(ArcUILMConfig) + "s");

         var filter = Builders<ArcUILMConfig>.Filter.Eq(x => x.ItemId, itemId) & Builders<ArcUILMConfig>.Filter.Eq(x => x.OrganizationId, organizationId);

         var searchResult = collection.Find(filter);

         // Null when no record has that ItemId in the caller's organization, even if one exists
         // under another organization.
         return await searchResult.FirstOrDefaultAsync();
     }

     public async Task<bool> DeleteUILMConfig(string itemId)
     {
         var organizationId = _securityContextProvider.GetSecurityContext().OrganizationId;

         var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext(_securityContextProvider.GetSecurityContext().TenantId) 
                                                            .GetCollection<ArcUILMConfig>(nameof(ArcUILMConfig) + "s");

         var filter= Builders<ArcUILMConfig>.Filter.Eq(x => x.ItemId,itemId) & Builders<ArcUILMConfig>.Filter.Eq(x => x.OrganizationId, organizationId);

         // Removes at most one match, and true is returned whether or not anything was deleted.
         await collection.DeleteOneAsync(filter);

         return true;
     }

     public async Task<List<ArcUILMConfig>> GetArcUILMConfigs(GetUILMConfigsCommand command)
     {
         var organizationId = _securityContextProvider.GetSecurityContext().OrganizationId;

         var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext(_securityContextProvider.GetSecurityContext().TenantId)
                                                            .GetCollection<ArcUILMConfig>(nameof(ArcUILMConfig) + "s");

         // With no usable filter values, the query returns every record of the caller's
         // organization.
         var filter = Builders<ArcUILMConfig>.Filter.Eq(x => x.OrganizationId, organizationId);

         if (command.Filter != null)
         {
             // Name and SiteName are exact matches, and whitespace-only values count as absent;
             // e.g. Name "A" with SiteName " " filters on organization and Name only.
             if (!string.IsNullOrWhiteSpace(command.Filter.Name) && !string.IsNullOrWhiteSpace(command.Filter.SiteName))
             {
                 filter = Builders<ArcUILMConfig>.Filter.Eq(x => x.OrganizationId, organizationId) & Builders<ArcUILMConfig>.Filter.Eq(x => x.Name, command.Filter.Name) & Builders<ArcUILMConfig>.Filter.Eq(x => x.SiteName, command.Filter.SiteName);
             }

             else if (!string.IsNullOrWhiteSpace(command.Filter.Name))
             {
                 filter = Builders<ArcUILMConfig>.Filter.Eq(x => x.OrganizationId, organizationId) & Builders<ArcUILMConfig>.Filter.Eq(x => x.Name, command.Filter.Name);
             }

             else if (!string.IsNullOrWhiteSpace(command.Filter.SiteName))
             {
                 filter = Builders<ArcUILMConfig>.Filter.Eq(x => x.OrganizationId, organizationId) & Builders<ArcUILMConfig>.Filter.Eq(x => x.SiteName, command.Filter.SiteName);
             }
         }

         // The sort is a JSON string that converts to a sort definition; without one, results are
         // ordered by _id ascending.
         var sort = command.Sort == null ? "{_id: 1}" : command.Sort;

         var searchResult = collection.Find(filter).Sort(sort);            

         // All matches are loaded into one list, with no paging or limit.
         return await searchResult.ToListAsync();             
     }
 }
}
