/*
 * Reads and writes tenant-scoped MongoDB records for leads, persons and companies, as one part of
 * a partial repository class. Each method gets a tenant data context from
 * _blocksMongoDbDataContextProvider, picks the collection named after the entity type plus "s" (or
 * "sDeleted"), and runs a find, insert, update or delete. The security context from
 * _securityContextProvider supplies the organization, tenant and user ids that scope queries and
 * fill the ownership and access fields of new records. Some methods build on others:
 * AddPersonForEsignature first resolves the organization name, EditPerson reads the person and
 * then its creating user, and AddLead maps the salutation before calling InsertArcLead.
 */
using Microsoft.Extensions.Logging;
using MongoDB.Driver;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Torvera;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.DataContext
{
    public partial class ArcBusinessRepository: IArcBusinessRepository
    {
          /// <summary>
          /// Puts leads back after a merge. It removes the leadsToDelete ids from the deleted-leads
          /// collection, removes the primary lead from the active collection, and then inserts the
          /// supplied leads into the active collection. The result is true only when leads is
          /// non-empty and all three calls finish. A null or empty list touches nothing and returns
          /// false. Deleting the primary before the insert lets a supplied lead with the primary's
          /// ItemId be written back without clashing with the old document.
          /// </summary>
          public async Task<bool> UndoMergeLeads(string primaryLeadId, IList<ArcLead> leads, List<string> leadsToDelete)
        {
            // Matches any lead whose ItemId appears in leadsToDelete; an empty list matches no
            // documents.
            var leadTableDeletFilter = Builders<ArcLead>.Filter.In(x => x.ItemId, leadsToDelete);
            var arcleadTablefilter = Builders<ArcLead>.Filter.Eq(x => x.ItemId, primaryLeadId);
            try
            {
                if (leads != null && leads.Count() > 0)
                {

                   await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcLead>(nameof(ArcLead)+ "sDeleted").DeleteManyAsync(leadTableDeletFilter);
                   await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcLead>(nameof(ArcLead)+ "s").DeleteManyAsync(arcleadTablefilter);
                   await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcLead>(nameof(ArcLead) + "s").InsertManyAsync(leads);
                    return true;
                }
                return false;
            }
            catch (MongoException ex)
            {
                // A MongoException is logged at information level as the serialized exception and
                // becomes a false result. Any steps that already completed are not rolled back
                // here.
                _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(ex)}");
            }
            return false;
        }
        /// <summary>
        /// The query string is passed as the filter, so it must be a filter document in text form
        /// that the driver can parse. The search runs in the TorveraLeads collection of the
        /// caller's tenant.
        /// </summary>
        public async Task<IEnumerable<TorveraLead>> GetTorveraLeads(string query)
{
        IMongoCollection<TorveraLead> collection = _blocksMongoDbDataContextProvider.GetTenantDataContext(_securityContextProvider.GetSecurityContext().TenantId)
         .GetCollection<TorveraLead>(nameof(TorveraLead) + "s");
        var llead = await collection.FindAsync<TorveraLead>(query);
     
            // The cursor is wrapped lazily, so documents stream when the caller enumerates them
            // and can be enumerated only once.
            return  llead.ToEnumerable();

}

        /// <summary>
        /// Looks up a TorveraLead by ItemId in the caller's tenant. First() throws
        /// InvalidOperationException when no document matches.
        /// </summary>
        public async Task<TorveraLead> GetTorveraCustomer(string itemId)
        {

            var lLead = await _blocksMongoDbDataContextProvider.GetTenantDataContext(_securityContextProvider.GetSecurityContext().TenantId)
                .GetCollection<TorveraLead>(nameof(TorveraLead) + "s")
                .FindAsync<TorveraLead>(x => x.ItemId == itemId);
            return lLead.First();
        }
        
        /// <summary>
        /// Matches persons that have an OrganizationList entry whose OrganizationId contains the
        /// argument as a substring rather than equalling it. For example, "org1" also matches an
        /// entry "org12".
        /// </summary>
        public async Task<List<Person>> GetPersonByOrganization(string organizationId)
        {
            var items = await _blocksMongoDbDataContextProvider
                .GetTenantDataContext()
                .GetCollection<Person>(nameof(Person) + "s")
                .FindAsync<Person>(x=>x.OrganizationList.Where(y=>y.OrganizationId.Contains(organizationId)).Any()
            );
            return items.ToList();
        }
        
        /// <summary>
        /// Exact match on the lead's OrganizationId. All matches are loaded into a list.
        /// </summary>
        public async Task<List<ArcLead>> GetLeadByOrganization(string organizationId)
        {
            var items = await _blocksMongoDbDataContextProvider
                .GetTenantDataContext()
                .GetCollection<ArcLead>(nameof(ArcLead) + "s")
                .FindAsync<ArcLead>(x=>x.OrganizationId == organizationId
            );
            return items.ToList();
        }

        /// <summary>
        /// Leads of the given organization whose Email contains serachKey as a substring. The
        /// result is a lazy, single-pass cursor enumeration.
        /// </summary>
        public async Task<IEnumerable<ArcLead>> SearchLeadByOrganization(string organizationId, string serachKey)
        {
            var items = await _blocksMongoDbDataContextProvider
                .GetTenantDataContext()
                .GetCollection<ArcLead>(nameof(ArcLead) + "s")
                .FindAsync<ArcLead>(x=>x.OrganizationId == organizationId && x.Email.Contains(serachKey)
            );
            return items.ToEnumerable();
        }

        /// <summary>
        /// Loads every lead of the caller's organization into memory and checks phone numbers on
        /// the client side. It returns the ItemId of the first lead with an exact, case-sensitive
        /// phone match, or an empty string when none matches.
        /// </summary>
        public async Task<string> CheckIfTheLeadExistsWithPhone(string phone)
        {
            var securityContext = _securityContextProvider.GetSecurityContext();
            var lead = await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<ArcLead>(nameof(ArcLead) + "s")
                .FindAsync<ArcLead>(x=>x.OrganizationId.Equals(securityContext.OrganizationId));
            var leads = lead.ToList();
            if(leads != null && leads.Count() > 0){
                foreach(var p in leads)
                {
                    // Entries with a null Phone are skipped, so a null phone argument never
                    // matches.
                    if(p.PhoneNumbers.Where(x=> x.Phone != null && x.Phone.Equals(phone)).Count() > 0)
                        {
                            return p.ItemId;
                        }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Exact email match across the whole Persons collection of the tenant, with no
        /// organization filter. It returns the first match's ItemId, or an empty string when there
        /// is none.
        /// </summary>
        public async Task<string> CheckIfThePersonExist(string email)
        {
             var securityContext = _securityContextProvider.GetSecurityContext();
            var lead = await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<Person>(nameof(Person) + "s")
                .FindAsync<Person>(x=>x.Email.Equals(email));
           var person= lead.FirstOrDefault();
            if(person == null)
            {
                return string.Empty;
            }
            return person.ItemId;
        }
        /// <summary>
        /// Inserts a Person with the id supplied by the caller and returns that same id. The
        /// organization name is looked up first, so a missing company stops the call before
        /// anything is inserted.
        /// </summary>
        public async Task<string> AddPersonForEsignature(string email, string phone, string firstName, string lastName, string language, string itemId, string proposedUserId)
        {
            var organizationName= await GetNameOfOrganizationById(_securityContextProvider.GetSecurityContext().OrganizationId);
            // The six roles include ids tied to the organization. For organization "o1" they are
            // "user_o1" and "company_o1".
            List<string> roleList=new List<string> {
                "appuser", "anonymous", "companyuser", 
                "user_"+_securityContextProvider.GetSecurityContext().OrganizationId, 
                "company_"+_securityContextProvider.GetSecurityContext().OrganizationId,
                "esigexternal"};
                // Read access adds "user_<org>" to the admin roles, while write and update are
                // limited to "admin", "globaladmin" and "admin_<org>".
                string[] RolesAllowedToRead = new[] { "admin", "globaladmin", "admin_"+_securityContextProvider.GetSecurityContext().OrganizationId,"user_"+_securityContextProvider.GetSecurityContext().OrganizationId};
                // The proposed user and the current caller may read, write and update the person,
                // but only the caller is listed as allowed to delete it.
                string[] idAllowed = new[] { proposedUserId, _securityContextProvider.GetSecurityContext().UserId };
                string[] RolesAllowed = new[] { "admin", "globaladmin", "admin_"+_securityContextProvider.GetSecurityContext().OrganizationId};
            await _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<Person>(nameof(Person) + "s")
            .InsertOneAsync(new Person
            {
                OrganizationId=_securityContextProvider.GetSecurityContext().OrganizationId,
                Language = language,
                IdsAllowedToDelete=new[] { _securityContextProvider.GetSecurityContext().UserId },
                ItemId= itemId,
                IdsAllowedToRead = idAllowed,
                IdsAllowedToWrite = idAllowed,
                IdsAllowedToUpdate = idAllowed,
                RolesAllowedToRead=RolesAllowedToRead,
                RolesAllowedToUpdate= RolesAllowed,
                RolesAllowedToWrite= RolesAllowed,
                PhoneNumber=phone,
                TenantId= _securityContextProvider.GetSecurityContext().TenantId,
               CreatedBy = proposedUserId,
                ProposedUserId= proposedUserId,
                 OrganizationList = new List<OrganizationList>() {
                    new OrganizationList { IsDefaultOrganization = true, OrganizationId = _securityContextProvider.GetSecurityContext().OrganizationId, OrganizationName = organizationName, Role = "companyuser" }
                },
                FirstName=firstName,
                LastName=lastName,
                DisplayName=firstName+" "+lastName,
                    Email = email,
                    Roles = roleList.ToArray(),
                    CreateDate = DateTime.UtcNow
             });
            return itemId;
        }

        /// <summary>
        /// Fills in the phone only when the stored person has no PhoneNumber yet; an existing
        /// number is left unchanged. The call returns personId either way. personId must resolve to
        /// a person, because its fields are read without a null check.
        /// </summary>
        public async Task<string> EditPerson(string phone, string firstName, string lastName, string personId)
        {
            var person = await GetPerson(personId);
            if(string.IsNullOrEmpty(person.PhoneNumber))
            {

                var person_builder = Builders<Person>.Filter;
                var filter_p = person_builder.Eq(x => x.ItemId, personId);
                var update_builder_p = Builders<Person>.Update;
                var update_p = update_builder_p.Set(x => x.PhoneNumber, phone);
                await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<Person>(nameof(Person) + "s").UpdateOneAsync(filter_p, update_p);
                //user that is connected with the used person
                
                    User user =await GetUser(person.CreatedBy);
                    if (user != null)
                    {
                        user.PhoneNumber = phone;
                        await UpdateUser(user);
                    }
                
            }
            return personId;
        }
        /// <summary>
        /// Builds and inserts an ArcLead with the caller's organization and returns the given
        /// itemId. salutation must be non-null because it is lowercased before the lookup.
        /// </summary>
        public async Task<string> AddLead(string salutation, string email, string phone, string firstName, string lastName, string itemId, string proposedUserId, string[] metaTags, string joinedFrom)
        {
            var salutations = await GetSalutations();
            // Match is case-insensitive after the input is trimmed. For example, " MR " matches a
            // stored value "Mr", and the stored casing is what the lead keeps.
            var salutation_s = salutations.Find(x => x.Value.ToLower() == salutation.ToLower().Trim());
            // Replaced with an empty string so the ToLower call for MirrorFirstName cannot fail on
            // null.
            if (firstName == null)
            {
                firstName = string.Empty;
            }  
                    var lead = new ArcLead()
                    {
                        Salutation = salutation_s == null ? string.Empty : salutation_s.Value,
                        OrganizationId = _securityContextProvider.GetSecurityContext().OrganizationId,
                        MetaTags = metaTags,
                        PhoneNumbers = new List<PhoneDetail>() { new PhoneDetail() { Phone = phone } },
                        ItemId = itemId,
                        ProposedUserId = proposedUserId,
                        FirstName = firstName ?? string.Empty,
                        LastName = lastName ?? string.Empty,
                        MirrorFirstName= firstName.ToLower(),
                        Emails = new List<EmailDetail>() { new EmailDetail() { Email = email } },
                        JoinedForm = joinedFrom,
                        Phone = phone,
                        Email = email

                    };

         await InsertArcLead(lead);
            return itemId;
        }
        /// <summary>
        /// Sets FirstName, LastName and Phone on the lead with ItemId leadId and returns leadId.
        /// </summary>
        public async Task<string> EditLead(string phone, string firstName, string lastName, string leadId)
        {
            var lead_builder = Builders<ArcLead>.Filter;
            var filter = lead_builder.Eq(x => x.ItemId, leadId);

            var update_builder = Builders<ArcLead>.Update;
            var update = update_builder.Set(x => x.FirstName, firstName).Set(x => x.LastName, lastName).Set(x => x.Phone, phone);
           // With IsUpsert, a missing lead is created holding only ItemId, taken from the equality
           // filter, plus the three set fields.
           await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcLead>(nameof(ArcLead) + "s").UpdateOneAsync(filter, update, new UpdateOptions { IsUpsert = true });
            return leadId;
        }

        /// <summary>
        /// Returns the Name of the first company with the given ItemId. FirstOrDefault yields null
        /// when there is no match, so a missing company ends in a NullReferenceException rather
        /// than a null name.
        /// </summary>
        public async Task<string> GetNameOfOrganizationById(string id)
        {
            var companies= await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcCompany>(nameof(ArcCompany) + "s")
                .FindAsync<ArcCompany>(x => x.ItemId == id);
            return companies.FirstOrDefault().Name;
        }

    }
}
