/*
 * Reads and writes tenant-scoped MongoDB collections for leads, companies, client credentials,
 * country data and bulk items, each reached through the tenant data context and named after its
 * entity type plus "s". Organization lookups chain together: a client credential's creator leads
 * to a Person record whose OrganizationId is returned. Lead creation fills in defaults, audit
 * fields and row-level security around the insert. Merging archives the old leads into a separate
 * "Deleted" collection, removes them from the live one and then inserts the new primary lead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Torvera;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Genesis.Framework.PDS.Entity;

namespace Dalsalix.Blocks.Business.Signature.Services.DataContext
{
    public partial class ArcBusinessRepository : IArcBusinessRepository
    {
        public async Task<string> GetTheOrganizationofAUser(string userId)
        {
            // Finds the first Person whose CreatedBy equals userId, ignoring case, and returns
            // that person's OrganizationId.
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<Person>(nameof(Person) + "s").Find(x => x.CreatedBy.ToUpper() == userId.ToUpper())
                .FirstOrDefaultAsync()).OrganizationId;
        }
        public async Task<GetClientSecretResponse> GetClientSecret(GetClientSecretCommand command)
        {
            // Every credential in the organization is returned, whether or not it is marked for
            // deletion; that flag only sets Active.
            var filter = Builders<ClientCredential>.Filter.Eq(x => x.OrganizationId, command.OrganizationId);

            var filteredRecords = await _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<ClientCredential>(nameof(ClientCredential) + "s")
            .FindAsync(filter);

            if(filteredRecords == null)
                return new GetClientSecretResponse();

            List<ClientCredentialDto> ClientCredentials= new();

            filteredRecords.ToList().ForEach(cred => {

                // A secret stays readable for 60 minutes after creation and is masked after that.
                // A credential created 30 minutes ago is returned as stored; one created 90
                // minutes ago goes through MaskSecret.
                var isMasked = (DateTime.UtcNow.Subtract(cred.CreateDate.ToUniversalTime()) > TimeSpan.FromMinutes(60) ? true : false);

                // The 10 is passed to MaskSecret with the stored secret; the masked value replaces
                // the secret in the result.
                var decryptedSecret = isMasked ? _clientSecretGenerator.MaskSecret(cred.ClientSecret, 10) : cred.ClientSecret;
           
                var clientCredentialDTO = new ClientCredentialDto{
                    Active = !cred.IsMarkedToDelete,
                    ClientId = cred.ItemId,
                    ClientSecret = decryptedSecret,
                    CreatedBy = cred.CreatedBy,
                    CreatedDate = cred.CreateDate,
                    IsMasked = isMasked,
                };

                ClientCredentials.Add(clientCredentialDTO);
                
            });
            return new GetClientSecretResponse(){
                ClientCredentials = ClientCredentials,
            };

        }
        public async Task<string> GetTheOrganizationofAUserFromClientCredential(string userId)
        {
            // Two steps: the credential whose ItemId equals the given id gives its CreatedBy, and
            // that creator is then resolved to an organization through the Person lookup above.
            var orgId = (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<ClientCredential>($"{nameof(ClientCredential)}s").Find(x => x.ItemId ==userId)
                .FirstOrDefaultAsync()).CreatedBy;

            return await GetTheOrganizationofAUser(orgId);
        }
        public async Task<bool> UpsertTorveraItems(List<TorveraItem> torveraItems)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<TorveraItem>($"{nameof(TorveraItem)}s");

            var bulkOps = new List<WriteModel<TorveraItem>>();

            foreach (var item in torveraItems)
            {
                // Each item replaces the document with the same ItemId, or is inserted if none
                // exists. Re-sending the same items therefore overwrites rather than duplicates
                // them.
                var upsertOne = new ReplaceOneModel<TorveraItem>(
                        Builders<TorveraItem>.Filter.Eq(x => x.ItemId, item.ItemId), item)
                    { IsUpsert = true };
                bulkOps.Add(upsertOne);

            }

            // All replacements go in one bulk call. The method returns true once the call
            // completes, and exceptions propagate to the caller.
            await collection.BulkWriteAsync(bulkOps);
            return true;
        }
        public async Task<CommandResponse> InsertArcLead(ArcLead arcLead)
        {
            var response =new CommandResponse();
            // Duplicates are detected only by ItemId in the live lead collection. On a match
            // nothing is written and the message goes back in ExternalError.
            if (await CheckDuplicateLead(arcLead.ItemId))
            {
                response.ExternalError = "Duplicate - Contact already exists";
                return response;
            }

            // Any incoming tags are replaced, not appended to, and the language is fixed for every
            // new lead.
            arcLead.Tags = new[] { "Is-A-Lead" };
            arcLead.Language = "en-US";
            // MirrorFirstName holds a lowercase copy of the first name, with a fixed placeholder
            // when the name is null or empty.
            if (string.IsNullOrEmpty(arcLead.FirstName))
            {
                arcLead.MirrorFirstName = "zzzzzzz";
            }
            else
            {
                arcLead.MirrorFirstName = arcLead.FirstName.ToLower();
            }

            // The create and update timestamps get the same UTC instant, and both audit user
            // fields get the current security context's user.
            arcLead.CreateDate = arcLead.LastUpdateDate = DateTime.UtcNow;
            arcLead.LastUpdatedBy = arcLead.CreatedBy = _securityContextProvider.GetSecurityContext().UserId;
      
            // Row-level security is attached before the insert so the stored document already
            // carries it; EditLeadRowLevelSecurity then runs on the lead after it is stored.
            await _rowLevelSecurityHandler.AddRowLevelSecurityAsync(arcLead);

            await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<ArcLead>($"{nameof(ArcLead)}s")
                .InsertOneAsync(arcLead);
            await EditLeadRowLevelSecurity(arcLead);

            // Success is reported through ExternalError as well, so callers tell the outcomes
            // apart by the message text.
            response.ExternalError = "Successfully added a new contact";
            return response;
        }
        public async Task<bool> CheckDuplicateLead(string itemId)
        {
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                    .GetCollection<ArcLead>($"{nameof(ArcLead)}s").FindAsync(x => x.ItemId == itemId)).Any();
        }
        public async Task<bool> CheckTorveraDuplicateLead(string itemId)
        {
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<TorveraLead>($"{nameof(TorveraLead)}s").FindAsync(x => x.ItemId == itemId)).Any();
        }

        public async Task<IEnumerable<ArcLead>> GetLeads(string query)
        {
            // The query string is used as a MongoDB filter document. ToEnumerable yields results
            // lazily from the cursor as the caller iterates.
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                    .GetCollection<ArcLead>($"{nameof(ArcLead)}s")
                    .FindAsync(query))
                .ToEnumerable();
            
        }
        public async Task<ArcCompany> GetArcCompanyForLead(string companyId)
        {
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                    .GetCollection<ArcCompany>($"{nameof(ArcCompany)}s")
                .FindAsync(x => x.ItemId == companyId)).FirstOrDefault();
            
        }
        public async Task<ArcCompany> GetArcCompanyWithName(string companyName, string organizationId)
        {
            // Collects the ItemIds of all persons in the organization; the sequence is deferred
            // and is evaluated when the next query uses it.
            var persons = _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<Person>($"{nameof(Person)}s")
                .Find(x => x.OrganizationId.Equals(organizationId)).ToEnumerable().Select(x => x.ItemId);

            // Connections whose child is one of those persons give their ParentEntityIDs, the set
            // of creators whose companies count as belonging to the organization.
            var users = (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<Connection>($"{nameof(Connection)}s")
                .FindAsync(x => persons.Contains(x.ChildEntityID))).ToList().Select(x => x.ParentEntityID);
            
            // The name match trims the input and ignores case on both sides, so "  Acme " matches
            // a stored "ACME". The first match among those creators is returned, or null.
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<ArcCompany>($"{nameof(ArcCompany)}s")
                .FindAsync(x => x.Name.ToLower() == companyName.Trim().ToLower()
                                && users.Contains(x.CreatedBy))).FirstOrDefault();
        }

        public async Task<ReplaceOneResult> UpdateArcLead(ArcLead arcLead)
        {
            var filter = Builders<ArcLead>.Filter.Eq(x=> x.ItemId, arcLead.ItemId);

            // The whole stored document is replaced by the one passed in, matched on ItemId. There
            // is no upsert, so a missing lead gives a result with zero matches.
            return await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<ArcLead>($"{nameof(ArcLead)}s")
                .ReplaceOneAsync(filter, arcLead);
        }

        public async Task<List<CountryInfo>> GetAllCountryInfo()
        {
            return (await _blocksMongoDbDataContextProvider
                    .GetTenantDataContext().GetCollection<CountryInfo>($"{nameof(CountryInfo)}s")
                    .FindAsync(_ => true))
                .ToList();
        }

        public async Task CreateArcComapny(ArcCompany arcCompany)
        {
            await _blocksMongoDbDataContextProvider
                .GetTenantDataContext().GetCollection<ArcCompany>($"{nameof(ArcCompany)}s").InsertOneAsync(arcCompany);
        }
        public async Task CreateArcLead(ArcLead arcLead)
        {
            await _blocksMongoDbDataContextProvider
                .GetTenantDataContext().GetCollection<ArcLead>($"{nameof(ArcLead)}s").InsertOneAsync(arcLead);
        }
        public async Task<IEnumerable<ArcLead>> GetDeletedArcLeads(List<string> leadIds)
        {
            var filter = Builders<ArcLead>.Filter.In(x => x.ItemId, leadIds);
            // Reads from the archive collection that MergeLeads fills, not from the live lead
            // collection.
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                    .GetCollection<ArcLead>($"{nameof(ArcLead)}sDeleted")
                    .FindAsync(filter)).ToEnumerable();
        }
        public async Task<bool> MergeLeads(ArcLead newPrimaryLead, IList<ArcLead> leads, List<string> leadsToDelete)
        {
            // leadsToDelete selects what is removed from the live collection, while leads is what
            // gets archived; the two lists are passed separately.
            var filter = Builders<ArcLead>.Filter.In(x => x.ItemId, leadsToDelete);
            try
            {
                // record deleted lead into sub collection 
                if (leads != null && leads.Count() > 0)
                {
                    // The leads are archived first so their data is kept before the delete runs.
                    // The three writes are separate calls, so a failure leaves any earlier writes
                    // in place.
                    await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                        .GetCollection<ArcLead>($"{nameof(ArcLead)}sDeleted")
                        .InsertManyAsync(leads);

                    //delete 
                    await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                        .GetCollection<ArcLead>($"{nameof(ArcLead)}s")
                        .DeleteManyAsync(filter);

                    // The new primary lead is inserted only after the old records are removed, so
                    // it may reuse an ItemId from leadsToDelete.
                    await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                        .GetCollection<ArcLead>($"{nameof(ArcLead)}s")
                        .InsertOneAsync(newPrimaryLead);

                    return true;
                }

                // With a null or empty leads list nothing is archived, deleted or inserted, and
                // false is returned.
                return false;
            }
            catch (MongoException ex)
            {
                // Only MongoException is caught. It is logged at information level with the
                // serialized exception and turned into false, while other exception types
                // propagate.
                _logger.LogInformation(
                    $"{MethodBase.GetCurrentMethod()?.DeclaringType?.FullName} - {MethodBase.GetCurrentMethod()?.Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(ex)}");
                return false;
            }
        }
    }
}
