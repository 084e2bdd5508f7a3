/*
 * Manages the tenant's UserRoleMaps collection, where each document links one user to one role
 * name and carries a Tags array of organization ids, and also reads and extends the Roles array on
 * User documents. The tag methods work in two round trips: they first find the user's matching
 * maps and collect their ItemIds, then run one UpdateMany filtered on those ids. The organization
 * id comes either from an argument or from the current security context.
 * GetUserRolesOfCurrentOrganization only returns maps whose tags were set by these methods, and
 * GenerateUserRoleMapForUserForFirstTimeNewOrganizarion rebuilds a user's maps from scratch.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MongoDB.Driver;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;
using DalsalixBlocks.Genesis.Framework;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Genesis.Framework.Repositories;
using DalsalixBlocks.Genesis.Framework.Tenants;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.DataContext
{
    public partial class ArcBusinessRepository : IArcBusinessRepository
    {
        /// <summary>
        /// Set replaces the whole Tags array with one element, so any organization ids tagged
        /// earlier on the matched maps are dropped.
        /// </summary>
        public async  Task<bool> PutOrganizationTagsInUserRoleMap(string userId, string organizationId,string[] roles)
        {
            // Matches only maps whose RoleName is exactly one of the given roles. An empty roles
            // array matches nothing, so the update touches no document.
            var userRoleMapIdList = (await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<UserRoleMap>(nameof(UserRoleMap) + 's').FindAsync(x => x.UserId == userId && roles.ToList().Contains(x.RoleName))).ToList().Select(x => x.ItemId).ToList();
            FilterDefinition<UserRoleMap> filter = Builders<UserRoleMap>.Filter.In(x => x.ItemId, userRoleMapIdList);
            UpdateDefinition<UserRoleMap> update = Builders<UserRoleMap>.Update.Set(x => x.Tags, new[] { organizationId });
            await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<UserRoleMap>(nameof(UserRoleMap) + 's').UpdateManyAsync(filter, update);
            // The result is false whatever the update matched.
            return false;

        }
        /// <summary>
        /// Unlike the Put variant, this appends to Tags. $push does not check for existing values,
        /// so calling it twice with the same organization leaves two equal entries.
        /// </summary>
        public async Task<bool> PushOrganizationTagsInUserRoleMap(string userId, string organizationId, string[] roles)
        {
            var userRoleMapIdList = (await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<UserRoleMap>(nameof(UserRoleMap) + 's').FindAsync(x => x.UserId == userId && roles.ToList().Contains(x.RoleName))).ToList().Select(x => x.ItemId).ToList();
            FilterDefinition<UserRoleMap> filter = Builders<UserRoleMap>.Filter.In(x => x.ItemId, userRoleMapIdList);
            UpdateDefinition<UserRoleMap> update = Builders<UserRoleMap>.Update.Push(x => x.Tags, organizationId);
            await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<UserRoleMap>(nameof(UserRoleMap) + 's').UpdateManyAsync(filter, update);
            return false;

        }
        public async Task<bool> PutOrganizationTagsInUserRoleMapWithOutGuid(string userId, string[] roles)
        {
            // Loads every map of the user into memory, because the role test below is a substring
            // test done in C# rather than in the query.
            var userRoleMapList = (await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<UserRoleMap>(nameof(UserRoleMap) + 's').FindAsync(x => x.UserId== userId)).ToList();
            // Each role narrows the map list further, so a map is kept only if its role name
            // contains every role string.
            roles.ToList().ForEach(var => { userRoleMapList = userRoleMapList.Where(x => x.RoleName.Contains(var)).ToList(); });
            // With roles ["admin"], both "admin_org1" and "companyadmin" pass. With roles
            // ["admin", "org1"], only "admin_org1" passes. With an empty array, every map of the
            // user is kept.
            var userRoleMapIdList = userRoleMapList.Select(x => x.ItemId).ToList();
            FilterDefinition<UserRoleMap> filter = Builders<UserRoleMap>.Filter.In(x => x.ItemId,userRoleMapIdList);
            // The tag is the current security context's organization, not a caller-supplied one.
            UpdateDefinition<UserRoleMap> update = Builders<UserRoleMap>.Update.Push(x => x.Tags, _securityContextProvider.GetSecurityContext().OrganizationId);
            await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<UserRoleMap>(nameof(UserRoleMap) +'s').UpdateManyAsync(filter, update);
            return false;

        }
        /// <summary>
        /// Selects maps the same way as the Push variant, but $pull removes every occurrence of the
        /// current organization id from Tags.
        /// </summary>
        public async Task<bool> RemoveOrganizationTagsInUserRoleMapWithOutGuid(string userId, string[] roles)
        {
            var userRoleMapList = (await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<UserRoleMap>(nameof(UserRoleMap) + 's').FindAsync(x => x.UserId == userId)).ToList();
            roles.ToList().ForEach(var => { userRoleMapList = userRoleMapList.Where(x => x.RoleName.Contains(var)).ToList(); });
            var userRoleMapIdList = userRoleMapList.Select(x => x.ItemId).ToList();
            FilterDefinition<UserRoleMap> filter = Builders<UserRoleMap>.Filter.In(x => x.ItemId, userRoleMapIdList);
            UpdateDefinition<UserRoleMap> update = Builders<UserRoleMap>.Update.Pull(x => x.Tags, _securityContextProvider.GetSecurityContext().OrganizationId);
            await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<UserRoleMap>(nameof(UserRoleMap) + 's').UpdateManyAsync(filter, update);
            return false;

        }
        public async Task<List<string>> GetUserRolesOfCurrentOrganization(string userId)
        {
            // Returns the role names of the user's maps tagged with the current security context's
            // organization.
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<UserRoleMap>(nameof(UserRoleMap) + 's').FindAsync(x => x.UserId == userId && x.Tags.Contains(_securityContextProvider.GetSecurityContext().OrganizationId))).ToList().Select(x=>x.RoleName).ToList();
        }
        public async Task<bool> GenerateUserRoleMapForUserForFirstTimeNewOrganizarion(string userId, string organizationId)
        {
            // Every existing map of the user is deleted before the new set is inserted, so roles
            // tied to other organizations are lost too.
            FilterDefinition<UserRoleMap> filter = Builders<UserRoleMap>.Filter.Eq(x => x.UserId, userId);
            await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<UserRoleMap>(nameof(UserRoleMap) + 's').DeleteManyAsync(filter);
            var userName = await GetUserNameFromId( userId);
            var features = await GetArcFeatures(null);
            var userRoleMaps = new List<UserRoleMap>();
            var preStaticRoles = new List<string> { "companyadmin", "companyuser", "appuser", "anonymous", "esigexternal" };
            // For organizationId "org1", this gives "admin_org1", "company_org1" and "user_org1".
            var staticRoles = new List<string> { $"admin_{organizationId}", $"company_{organizationId}", $"user_{organizationId}" };
            // The delete above already removed all maps with this UserId, so this query normally
            // finds none and the base roles are added.
            if (!(await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<UserRoleMap>(nameof(UserRoleMap) + 's').FindAsync(x => x.UserId == userId)).Any())
            {
                // Each new map starts with Tags holding a single empty string. No map carries an
                // organization tag until a tagging method runs, so
                // GetUserRolesOfCurrentOrganization returns none of them before then.
                preStaticRoles.ForEach(var => { userRoleMaps.Add(new UserRoleMap() { Tags = new[] { string.Empty }, RoleName = var, ItemId = Guid.NewGuid().ToString(), UserId = userId, UserName = userName, TenantId = _securityContextProvider.GetSecurityContext().TenantId }); });
            }
            staticRoles.ForEach(var => { userRoleMaps.Add(new UserRoleMap() { Tags = new[] { string.Empty }, RoleName = var, ItemId = Guid.NewGuid().ToString(), UserId = userId, UserName = userName, TenantId = _securityContextProvider.GetSecurityContext().TenantId }); });
            // Each feature's RoleName gets the organization suffix, so a feature role "signer"
            // becomes "signer_org1".
            features.ForEach(var => { userRoleMaps.Add(new UserRoleMap() { Tags = new[] { string.Empty }, RoleName = var.RoleName + "_" + organizationId, ItemId = Guid.NewGuid().ToString(), UserId = userId, UserName = userName, TenantId = _securityContextProvider.GetSecurityContext().TenantId }); });
            // All maps built above are written in one InsertMany call.
            await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<UserRoleMap>(nameof(UserRoleMap) + 's').InsertManyAsync(userRoleMaps);
            return false;
        }
        public async Task<List<string>> GetUserRoles(string userId)
        {
            // Reads roles from the User document itself, not from the UserRoleMaps collection.
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<User>(nameof(User) + 's').FindAsync(x => x.ItemId == userId)).FirstOrDefault().Roles.ToList();
        }
        public async Task<bool> UpdateUserRoles(string userId,List<string> roles)
        {
            FilterDefinition<User> filter = Builders<User>.Filter.Eq(x => x.ItemId, userId);
            // AddToSetEach adds only the roles not already in the array and keeps the existing
            // ones. Passing duplicates or roles the user already has changes nothing for those
            // values.
            UpdateDefinition<User> update = Builders<User>.Update.AddToSetEach(x => x.Roles,roles.ToArray());
            await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<User>(nameof(User) + 's').UpdateOneAsync(filter, update);
            return false;
        }
    }
}
