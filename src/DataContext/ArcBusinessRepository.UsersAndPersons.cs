/*
 * Reads and updates Person, User, UserRoleMap, PlatformDictionary, TorveraLead and
 * ArcShareableOrganizationConfig documents in the tenant's MongoDB data context. Most collection
 * names are the type name plus "s". UpdateSignetories takes a person, finds the user who created
 * it, and rewrites that user's roles for the caller's organization on both the person and user
 * documents. It then tags the user's matching role maps with the organization id. The other
 * methods are lookups, whole-document replacements keyed by ItemId or Email, and a check that the
 * current organization may share with a list of other organizations.
 */
using Arc.Licensing.Management.Contracts.Enums;
using Arc.Licensing.Management.Contracts.Requests;
using FluentValidation;
using Microsoft.Extensions.Logging;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.SS.Formula.PTG;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Ecap.Campaign.Service.Entity.Tptm;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Torvera;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;
using DalsalixBlocks.Genesis.Framework.Helper;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Licensing.Management.Driver.Interfaces;
using DalsalixBlocks.Licensing.Service.Entities;
using DalsalixBlocks.Uam.Commands.Companies.v1.Commands;
using DalsalixBlocks.Uam.Commands.Extensions.v1.Commands;
using DalsalixBlocks.Uam.Commands.Organizations.v1.Commands;
using DalsalixBlocks.Uam.Commands.Organizations.v1.Commands.OrganizationPriviligaeModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime;
using System.Threading.Tasks;
using Arc.Licensing.Management.Contracts.Responses;
using static Dalsalix.Blocks.Business.Signature.Services.Constants.ExceptionConstants;
using DalsalixBlocks.Genesis.Framework.Extensions;
using DalsalixBlocks.Genesis.Framework.Repositories;
using Dalsalix.Arc.Entities.ArcOrganization;

namespace Dalsalix.Blocks.Business.Signature.Services.DataContext;

public partial class ArcBusinessRepository : IArcBusinessRepository
{
    public async Task<bool> UpdateSignetories(string personId)
    {
        
        var org_id = _securityContextProvider.GetSecurityContext().OrganizationId;
        // The person is loaded by ItemId, and the account changed is the user whose ItemId equals
        // that person's CreatedBy.
        var person = (await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<Person>(typeof(Person).Name + "s", null).FindAsync(x=>x.ItemId==personId)).FirstOrDefault();
        var user = (await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<User>(typeof(User).Name + "s", null).FindAsync(x=>x.ItemId==person.CreatedBy)).FirstOrDefault();
        if(user==null){
            return false;
        }
        // If the user already holds a role specific to this organization, nothing is written and
        // the method returns false.
        if (await CheckOrganizationSpecificRoleExist(user.ItemId,org_id))
            return false;
        // Each role is removed before it is added, so it ends up at the end of the list. Example
        // with org "o1": ["appuser","esigexternal"] becomes
        // ["appuser","esigexternal","company_o1","user_o1"]. List.Remove drops only the first copy
        // of a role.
        List<string> newRoles=new();
        newRoles=user.Roles.ToList();
        newRoles.Remove("esigexternal");
        newRoles.Remove("company_"+org_id);
        newRoles.Add("esigexternal");
        newRoles.Add("company_"+org_id);
        newRoles.Remove("user_"+org_id);
        newRoles.Add("user_"+org_id);
        // This call is made with the user's UserName and the fixed role "companyuser", and it runs
        // before the role arrays below are written.
        await PutOrganizationInPerson(user.UserName,org_id,"companyuser");

        //update in person
        var filter1= Builders<Person>.Filter.Eq(x => x.ItemId, person.ItemId);
        // The same array is written to both the person and the user, replacing their Roles fields,
        // so both end up with identical roles.
        var update1= Builders<Person>.Update.Set(x => x.Roles, newRoles.ToArray());
        await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<Person>(typeof(Person).Name + "s", null).UpdateOneAsync(filter1, update1);

        //update in user
        var filter2= Builders<User>.Filter.Eq(x => x.ItemId, user.ItemId);
        var update2= Builders<User>.Update.Set(x => x.Roles, newRoles.ToArray());
        await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<User>(typeof(User).Name + "s", null).UpdateOneAsync(filter2, update2);
        // This is awaited before the role-map query below runs.
        await GenerateUserRoleMapForUserForANewOrganizarion(user.ItemId, org_id);

        // Only role maps with these four names get the organization tag; the company_ and user_
        // roles built above are not among them.
        var roleNeedtoTagged=new string[]{"esigexternal","appuser","anonymous","companyuser"};
        var userRoleToTag=(await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<UserRoleMap>(typeof(UserRoleMap).Name + "s", null)
        .FindAsync(x=>x.UserId==user.ItemId && roleNeedtoTagged.Contains(x.RoleName))).ToList();
        // When no role maps match, this list is empty, the In filter matches nothing, and both Any
        // checks below are false, so no update runs.
        var userroleItemIds=userRoleToTag.Select(x=>x.ItemId).ToList();
        var filter= Builders<UserRoleMap>.Filter.In(x => x.ItemId, userroleItemIds);
        // Matched role maps that have tags get this organisation appended first; then those with a
        // null Tags array get a new array holding just this organisation.
        if(userRoleToTag.Any(x=>x.Tags!=null)){
            // Push appends without checking for duplicates, so running this again for the same
            // organization adds its id a second time.
            var userRoleupdated = Builders<UserRoleMap>.Update.Push(x => x.Tags, org_id);
            await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<UserRoleMap>(typeof(UserRoleMap).Name + "s", null).UpdateManyAsync(filter & Builders<UserRoleMap>.Filter.Ne(x => x.Tags, null), userRoleupdated);
        }
        if(userRoleToTag.Any(x=>x.Tags==null)){
            var userRoleupdateds = Builders<UserRoleMap>.Update.Set(x => x.Tags, new[] { org_id });
            await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<UserRoleMap>(typeof(UserRoleMap).Name + "s", null).UpdateManyAsync(filter & Builders<UserRoleMap>.Filter.Eq(x => x.Tags, null), userRoleupdateds);
        }
        // The method returns false here as well as on the early exits, so the result does not show
        // whether roles were changed.
        return false;
    }

    public async Task<List<OrganizationList>> GetListofOrganizations(string userId)
    {
        // Only the first person created by userId is used. The method returns null when there is
        // none; otherwise it returns that person's OrganizationList as stored.
        var person = (await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<Person>(typeof(Person).Name + "s", null).FindAsync(x => x.CreatedBy == userId)).FirstOrDefault();
        if (person == null)
            return null;
        return person.OrganizationList;
        
    }

    public async Task<Person> GetPerson(string personId)
    {
        return (await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<Person>(typeof(Person).Name + "s", null).FindAsync(x=>x.ItemId==personId)).FirstOrDefault();
    }

    public async Task<bool> SetPerson(Person person)
    {
        var filter= Builders<Person>.Filter.Eq(x => x.ItemId, person.ItemId);
        // FindOneAndReplace without options does not upsert, so nothing is written if no person
        // has this ItemId. The method returns true either way.
        await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<Person>(typeof(Person).Name + "s", null).FindOneAndReplaceAsync(filter, person);
        return true;
    }

    public async Task<User> GetUser(string userId)
    {
        return (await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<User>(typeof(User).Name + "s", null).FindAsync(x => x.ItemId == userId)).FirstOrDefault();
    }

    public async Task<bool> SetUser(User user)
    {
        var filter = Builders<User>.Filter.Eq(x => x.ItemId, user.ItemId);
        await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<User>(typeof(User).Name + "s", null).FindOneAndReplaceAsync(filter, user);
        return true;
    }

    public async Task<bool> UpdateUser(User user)
    {
        var filter = Builders<User>.Filter.Eq(x => x.ItemId, user.ItemId);
        // This has the same effect as SetUser: the stored document with this ItemId is replaced
        // whole.
        await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<User>(typeof(User).Name + "s", null).FindOneAndReplaceAsync(filter, user);
        return true;
    }

    public async Task<bool> UpdatePersonByEmail(Person person)
    {
        // The match is by Email rather than ItemId. If several persons share an email, only one of
        // them is replaced.
        var filter = Builders<Person>.Filter.Eq(x => x.Email, person.Email);
        await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<Person>(typeof(Person).Name + "s", null).FindOneAndReplaceAsync(filter, person);
        return true;
    }

    public async Task<List<Salutation>> GetSalutations()
    {
        List<Salutation> salutations = new();
        // Each dictionary entry named "Salutation" holds a JSON list in Value. The lists are
        // merged with Union, which drops entries that Salutation's equality treats as the same.
        foreach (var item in (await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<PlatformDictionary>("PlatformDictionarys")
            .FindAsync(x => x.Name == "Salutation")).ToList())
        {
            var sal = JsonConvert.DeserializeObject<List<Salutation>>(item.Value);
            salutations = salutations.Union(sal).ToList();
        }
        return salutations;
    }

    public PlatformDictionary GetPlatformDictionary(string value)
    {
        // This uses the TenantId from the security context explicitly. The stored Value is
        // lower-cased before comparing, so a value passed with capital letters never matches.
        return _blocksMongoDbDataContextProvider.GetTenantDataContext(_securityContextProvider.GetSecurityContext().TenantId).GetCollection<PlatformDictionary>(typeof(PlatformDictionary).Name + "s").Find(x => x.Value.ToLower() == value).FirstOrDefault();
    }

    public IEnumerable<TorveraLead> GetTorveraLeads(int skip, int limit)
    {
        try
        {
            // Paging is done by the server through Skip and Limit. If an exception is caught, it
            // is logged and an empty list is returned instead.
            return _blocksMongoDbDataContextProvider
                .GetTenantDataContext()
                .GetCollection<TorveraLead>("TorveraLeads")
                .Find(_ => true)
                .Skip(skip)
                .Limit(limit)
                .ToEnumerable();
        }
        catch (Exception exception)
        {
            _logger.LogError($"Exception getting torvera leads for skip - {skip}, limit - {limit} - Exception {exception.Message}");
        }
        return new List<TorveraLead>();
    }

    public async Task<bool> EntityShareWithOrganizationsAllowed(List<string> organizations)
    {
        string organizationId = _securityContextProvider.GetSecurityContext().OrganizationId;
        var arcShareableOrganizationConfigCollection =  _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<ArcShareableOrganizationConfig>(typeof(ArcShareableOrganizationConfig).Name + "s");

        foreach (var sharedOrganizationId in organizations)
        {
            // Sharing with the caller's own organization needs no rule. For example, with current
            // organization "A" and the list ["A","B"], only a rule from A to B is required.
            if (organizationId.Equals(sharedOrganizationId)) continue;
            var rule = await (await arcShareableOrganizationConfigCollection.FindAsync(x =>
                    x.OrganizationId.Equals(organizationId) && x.ToOrganizationId.Equals(sharedOrganizationId)))
                .FirstOrDefaultAsync();
            // Every other organization needs a config record from this organization to it with
            // both Enable and ToEnable set. The first one missing or disabled returns false. An
            // empty list returns true.
            if (rule == null) return false;
            if (!rule.ToEnable || !rule.Enable) return false;
        }

        return true;
    }
}
