/*
 * Reads and rewrites tenant MongoDB collections through `_blocksMongoDbDataContextProvider`,
 * naming each collection as the entity type name plus "s". The methods reset a person's roles and
 * access lists, seed user-role mappings for an organization, delete a person, reset a lead's
 * access lists, and read an organization's feature licensing records. The current user id, tenant
 * and organization come from `_securityContextProvider`. The access-list methods run a pull update
 * and then a push update, so each granted entry ends up stored once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Arc.Licensing.Management.Contracts;
using MongoDB.Driver;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.LMS;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.SiFlow;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Genesis.Framework.PlatformDataService;
using DalsalixBlocks.Iam.Driver.PlatformDataService;
using DalsalixBlocks.Integration.Driver;
using DalsalixBlocks.Licensing.Management.Driver;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Dalsalix.Blocks.Business.Signature.Services.DataContext
{
    public partial class ArcBusinessRepository : IArcBusinessRepository
    {
        /// <summary>
        /// Matches the person by `CreatedBy` equal to `userId`, not by `ItemId`, and changes only
        /// the first match. If nothing matches, both updates do nothing.
        /// </summary>
        public async Task<bool> UpdatePersonRolesWithOutTokenHelp(string userId,string currentUserOrganization, List<string> roles)
        {
            var currentUserId = _securityContextProvider.GetSecurityContext().UserId;

            var filter = Builders<Person>.Filter.Eq(x => x.CreatedBy, userId);
            // `PullAll` removes every occurrence of each listed value. The regex-looking strings
            // are therefore removed only where stored as literal text. This step also strips the
            // entries pushed below, so old copies do not pile up.
            var update = Builders<Person>.Update.Set(x => x.Roles, roles.ToArray()).PullAll(x => x.RolesAllowedToRead ,new string[] { "regex_admin_[a-zA-Z0-9-]*$", "regex_user_[a-zA-Z0-9-]*$", "admin_" + currentUserOrganization, "user_" + currentUserOrganization, "globaladmin" }).PullAll(x => x.RolesAllowedToWrite, new string[] { "regex_admin_[a-zA-Z0-9-]*$", "admin_" + currentUserOrganization, "globaladmin" }).PullAll(x => x.RolesAllowedToUpdate, new string[] { "regex_admin_[a-zA-Z0-9-]*$", "admin_" + currentUserOrganization, "globaladmin" }).Pull(x => x.IdsAllowedToRead, currentUserId).Pull(x => x.IdsAllowedToUpdate, currentUserId).Pull(x => x.IdsAllowedToWrite, currentUserId);
            await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<Person>(nameof(Person) + "s").UpdateOneAsync(filter, update);

            // This runs as a second update because MongoDB rejects a single update that both pulls
            // from and pushes to the same array. Example: if `RolesAllowedToRead` held
            // "globaladmin" twice, the pull removes both and this push leaves exactly one.
            var updateNext = Builders<Person>.Update.PushEach(x => x.RolesAllowedToRead, new string[] { "admin_" + currentUserOrganization, "user_" + currentUserOrganization, "globaladmin" }).PushEach(x => x.RolesAllowedToWrite, new string[] { "admin_" + currentUserOrganization, "globaladmin" }).PushEach(x => x.RolesAllowedToUpdate, new string[] { "admin_" + currentUserOrganization, "globaladmin" }).Push(x => x.IdsAllowedToRead, currentUserId).Push(x => x.IdsAllowedToUpdate, currentUserId).Push(x => x.IdsAllowedToWrite, currentUserId);           
            await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<Person>(nameof(Person) + "s").UpdateOneAsync (filter, updateNext);


            // Returns false whether or not a person was updated.
            return false;
        }

        /// <summary>
        /// Builds one `UserRoleMap` per role for the user, with fresh `ItemId`s and the caller's
        /// tenant, and stores them all in one insert. Returns false in every case.
        /// </summary>
        public async Task<bool> GenerateUserRoleMapForUserForANewOrganizarion(string userId, string organizationId)
        {
            _logger.LogInformation($"IGB2B Checker Repo- {System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName} - {System.Reflection.MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {organizationId}");
            var userName = await GetUserNameFromId(userId);
            var getAllFeatures = await GetArcFeatures(null);
            var userRoles = new List<UserRoleMap>();

            // The base roles are not suffixed with the organization, so they are shared across
            // organizations.
            List<string> allCreatedRoles = new List<string>() { "companyadmin", "companyuser", "appuser", "anonymous" };
            var staticRoles = new List<string>() {
                "admin_" + organizationId,
                "company_" + organizationId
                ,"user_" + organizationId
            };

            // Each base role is added only when the user has no mapping with that name yet. The
            // organization-suffixed roles get no such check and are inserted again on every call.
            foreach (var role in allCreatedRoles)
            {
                if (!(await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<UserRoleMap>(nameof(UserRoleMap)+"s").FindAsync(x=>x.UserId == userId && x.RoleName == role)).Any())
                {
                    staticRoles.Add (role);
                }
            }

            // `staticRoles` always holds at least the three organization roles, so `userRoles` is
            // never empty when inserted.
            staticRoles.ForEach(var =>
            {
                userRoles.Add(new UserRoleMap
                {
                    Tags = new string[] { String.Empty },
                    ItemId = Guid.NewGuid().ToString(),
                    RoleName = var,
                    UserId = userId,
                    UserName = userName,
                    TenantId = _securityContextProvider.GetSecurityContext().TenantId

                });
            });

            // Example with organization "o1", features whose `RoleName` is "a" and "b", and a user
            // who already has "companyadmin": the result is admin_o1, company_o1, user_o1,
            // companyuser, appuser, anonymous, a_o1 and b_o1, eight mappings in all.
            getAllFeatures.ForEach(var =>
            {
                userRoles.Add(new UserRoleMap
                {
                    Tags = new string[] { String.Empty },
                    ItemId = Guid.NewGuid().ToString(),
                    RoleName = var.RoleName + "_"+ organizationId,
                    UserId = userId,
                    UserName = userName,
                    TenantId = _securityContextProvider.GetSecurityContext().TenantId

                });
            }
            );
            await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<UserRoleMap>(nameof(UserRoleMap) + "s").InsertManyAsync(userRoles);
            return false;
        }

        /// <summary>
        /// Deletes the person whose `ItemId` is `personId`. Returns true only when exactly one
        /// document was deleted, and false when none matched.
        /// </summary>
        public async Task<bool> UnSetSignatories(string personId)
        {
            var filter = Builders<Person>.Filter.Eq(x => x.ItemId , personId);
            var isSigningSetted = await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<Person>(nameof(Person) + "s").DeleteOneAsync(filter);
            if (isSigningSetted.DeletedCount == 1)
            {
                return true;
            }
            return false;
        }

        public async Task<bool> EditLeadRowLevelSecurity(ArcLead arcLead)
        {
            // The organization comes from the caller's security context, not from the lead.
            string organizationId = _securityContextProvider.GetSecurityContext().OrganizationId;
            var filter = Builders<ArcLead>.Filter.Eq(x => x.ItemId, arcLead.ItemId);
            // Clears the organization's admin and user roles and the proposed user's id from the
            // lead's access arrays before they are pushed back. Any proposed user from an earlier
            // call who differs from `ProposedUserId` is not removed.
            var update = Builders<ArcLead>.Update.PullAll(x => x.RolesAllowedToRead, new string[] { "admin_" + organizationId, "user_" + organizationId }).PullAll(x => x.RolesAllowedToUpdate, new string[] { "admin_" + organizationId, "user_" + organizationId }).Pull(x => x.RolesAllowedToDelete, "admin_" + organizationId).Pull(x => x.IdsAllowedToRead, arcLead.ProposedUserId).Pull(x => x.IdsAllowedToUpdate, arcLead.ProposedUserId);
            await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcLead>(nameof(ArcLead) + "s").UpdateOneAsync(filter, update);

            // Grants both organization roles read and update rights, the admin role delete rights,
            // and the proposed user read and update rights.
            var updateNext = Builders<ArcLead>.Update.PushEach(x => x.RolesAllowedToRead, new string[] { "admin_" + organizationId, "user_" + organizationId }).PushEach(x => x.RolesAllowedToUpdate, new string[] {"admin_" + organizationId, "user_" + organizationId}).Push(x => x.RolesAllowedToDelete, "admin_" + organizationId).Push(x => x.IdsAllowedToRead, arcLead.ProposedUserId).Push(x => x.IdsAllowedToUpdate, arcLead.ProposedUserId);
            await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcLead>(nameof(ArcLead) + "s").UpdateOneAsync(filter, updateNext);
            // Returns true even when no lead has this `ItemId`.
            return true;
        }

        public async Task<GetOrganizationSubscriptionResponse> GetOrganizationSubscription(GetOrganizationSubscriptionCommand command)
        {
            // Collects every licensing record for the organization. The list is empty when none
            // exist.
            var features = (await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcFeatureLicensing>(nameof(ArcFeatureLicensing) + "s").FindAsync(x => x.OrganizationId == command.OrganizationId)).ToList();
            return new GetOrganizationSubscriptionResponse()
            {
                ArcFeatureLicensings = features
            };
        }
    }
}
