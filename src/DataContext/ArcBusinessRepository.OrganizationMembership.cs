/*
 * Looks up and updates user, person, connection, role map and feature records in tenant MongoDB
 * collections. Every query goes through the tenant data context from
 * `_blocksMongoDbDataContextProvider`, and each collection is named after its entity type plus
 * "s". `UserOrgAvailablityChecker` follows a user to its person through a connection record.
 * `SizeUserRole` copies a person's roles onto the user and rebuilds the user's role maps, relying
 * on `GetUserNameFromId` and on the role map generator for each organization.
 * `PutOrganizationInPerson` makes an organization the person's default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MongoDB.Driver;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Commands.TenDays;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;
using DalsalixBlocks.Genesis.Framework.Infrastructure;


namespace Dalsalix.Blocks.Business.Signature.Services.DataContext
{
    public partial class ArcBusinessRepository : IArcBusinessRepository
    {
        /// <summary>
        /// Follows a chain of lookups: the user by `UserName`, then the connection whose parent is
        /// that user, then the person who is the connection's child. There are three outcomes. With
        /// no user, both `IsAvailable` and `IsUserAvailable` are true. With a user but no
        /// connection, `IsAvailable` is true and `IsUserAvailable` is false, and the user's id and
        /// display name come back. Otherwise `IsUserAvailable` is also false, and `IsAvailable`
        /// depends on the person's organization list.
        /// </summary>
        public async Task<UserOrgAvailablityResponse> UserOrgAvailablityChecker(string userName, string organizationId)
        {
            var isAvailable = false;
            var myUser = await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User>(nameof(DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User) + "s")
                .FindAsync(x => x.UserName == userName);
            var userResult = await myUser.FirstOrDefaultAsync();

            if (userResult == null)
            {
                return new UserOrgAvailablityResponse{ IsAvailable = true, Info = "User Not Found", IsUserAvailable = true};
            }

            var connectionCollection =
                _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<DalsalixBlocks.Genesis.Framework.PDS.Entity.Connection>(nameof(DalsalixBlocks.Genesis.Framework.PDS.Entity.Connection) + "s");
            // `nameof(User)` yields just "User", so only connections whose parent is recorded
            // under that entity name are matched.
            var myConnection = await connectionCollection.FindAsync(x => x.ParentEntityID == userResult.ItemId && x.ParentEntityName == nameof(User));
            var connection = await myConnection.FirstOrDefaultAsync();
            if (connection == null)
            {
                return new UserOrgAvailablityResponse {IsAvailable = true, Info = "N/A", IsUserAvailable = false, UserId = userResult.ItemId, DisplayName = userResult.DisplayName};
            }

            var persons = await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<Person>(nameof(Person) + "s").FindAsync(x=>x.ItemId==connection.ChildEntityID);
            var firstPerson = await persons.FirstOrDefaultAsync();

            // Available when the person is missing, has no organization list, or has no entry for
            // `organizationId`. For example, a list holding "A" and "B" checked against "B" gives
            // false, and against "C" gives true. `string.Equals` here is an ordinal,
            // case-sensitive comparison.
            isAvailable = firstPerson?.OrganizationList == null || !(firstPerson.OrganizationList.Where(x => x.OrganizationId.Equals(organizationId)).Any());


            return new UserOrgAvailablityResponse {IsAvailable = isAvailable, Info = "N/A", IsUserAvailable = false, UserId = userResult.ItemId, DisplayName = userResult.DisplayName};
        }

        /// <summary>
        /// Builds an optional filter from the command. Blank or whitespace `Type` and `AppName`
        /// values are ignored. With a null command or no usable value, every `ArcFeature` document
        /// is returned.
        /// </summary>
        public async Task<List<global::Dalsalix.Blocks.Business.Signature.Services.Entities.ArcFeature>> GetArcFeatures(Commands.ArcFeatureCommand command = default)
        {
            MongoDB.Driver.FilterDefinition<global::Dalsalix.Blocks.Business.Signature.Services.Entities.ArcFeature> filter = null;
            if (command != null)
            {
                if (!string.IsNullOrWhiteSpace(command.Type))
                    filter = Builders<global::Dalsalix.Blocks.Business.Signature.Services.Entities.ArcFeature>.Filter.Eq(x => x.Type, command.Type);

                if (!string.IsNullOrWhiteSpace(command.AppName))
                {
                    var localFilter = Builders<global::Dalsalix.Blocks.Business.Signature.Services.Entities.ArcFeature>.Filter.Eq(x => x.AppName, command.AppName);
                    // When both values are given they are combined with AND. For example, `Type`
                    // "x" and `AppName` "y" return only features matching both.
                    filter = filter == null ? localFilter : filter & localFilter;
                }
            }

            return filter == null ? (await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<global::Dalsalix.Blocks.Business.Signature.Services.Entities.ArcFeature>(nameof(global::Dalsalix.Blocks.Business.Signature.Services.Entities.ArcFeature) + "s").FindAsync(_ => true)).ToList()
                : (await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<global::Dalsalix.Blocks.Business.Signature.Services.Entities.ArcFeature>(nameof(global::Dalsalix.Blocks.Business.Signature.Services.Entities.ArcFeature) + "s").FindAsync(filter)).ToList();
        }

        /// <summary>
        /// Returns the `UserName` of the first user whose `ItemId` equals `userId`.
        /// </summary>
        public async Task<string> GetUserNameFromId(string userId)
        {
            var user = await ( await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User>(nameof(DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User) + "s").FindAsync(x=>x.ItemId==userId)).FirstOrDefaultAsync();

            return user.UserName;
        }

        /// <summary>
        /// Does work only when a login link with `LinkId` exists; otherwise it returns `Sized`
        /// false with `Info` "Error". The steps run in order. The linked person's roles are written
        /// onto the user. Every role map for the user is then deleted and regenerated for each of
        /// the person's organizations. Finally, the maps for those roles are tagged with all
        /// organization ids.
        /// </summary>
        public async Task<SizeUserRoleResponse> SizeUserRole(SizeUserRoleCommand sizeUserCommand)
        {
            var myloginLink = (await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.LogInLink>(nameof(DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.LogInLink) + "s").FindAsync(x => x.ItemId == sizeUserCommand.LinkId));
            var loginLink = await myloginLink.FirstOrDefaultAsync();
            if (loginLink != null)
            {
                var person = (await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<Person>(nameof(Person) + "s").FindAsync(x => x.ItemId == loginLink.PersonId)).FirstOrDefault();
                // A person without an organization list belongs to no organization, so the loop below
                // rebuilds no role maps for it.
                person.OrganizationList ??= new();
                var filterRole = person.Roles.ToList();
                person.Roles = filterRole.ToArray();
                //update user role
                var filterCheck = Builders<User>.Filter.Eq(x => x.ItemId, loginLink.UserId);
                var updateRole = Builders<User>.Update
                                    .Set(x => x.Roles, person.Roles);

                // The user document is found by the login link's `UserId`, not by the person, so
                // the link must carry both ids.
                await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<User>(nameof(User) + "s").UpdateOneAsync(filterCheck, updateRole);

                //userRoleMap
                var filterRoleCheck = Builders<UserRoleMap>.Filter.Eq(x => x.UserId, loginLink.UserId);
                // Deleting first means the regenerated maps replace the user's previous ones
                // rather than adding to them.
                await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<UserRoleMap>(nameof(UserRoleMap) + "s").DeleteManyAsync(filterRoleCheck);

                foreach (var i in person.OrganizationList)
                {
                    _logger.LogInformation("++Create role maps for organization: "+i.OrganizationId);
                    // Runs once per organization and in list order, each call awaited before the
                    // next starts.
                    await GenerateUserRoleMapForUserForFirstTimeNewOrganizarion(loginLink.UserId, i.OrganizationId);
                }
                var userRoleMapSamples = new List<UserRoleMap>();

                var userName = await GetUserNameFromId(loginLink.UserId);
                person.Roles.ToList().ForEach(var =>
                {
                    userRoleMapSamples.Add(
                        new UserRoleMap { 
                            ItemId = Guid.NewGuid().ToString(),
                            RoleName = var,
                            Tags = new[] { person.OrganizationId },
                            UserId = loginLink.UserId, 
                            UserName = userName, 
                            TenantId = _securityContextProvider.GetSecurityContext().TenantId});
                });

                // The ids keep the order of the person's organization list.
                var organizationIds = person.OrganizationList.Select(x => x.OrganizationId);
                var filterRoleMapCheck =
                    Builders<UserRoleMap>.Filter.In(x => x.RoleName, person.Roles) & Builders<UserRoleMap>.Filter.Eq(x => x.UserId, loginLink.UserId);

                // `PushEach` appends to the existing `Tags` rather than replacing them. For
                // example, with organizations "A" and "B", each matched map gets "A" then "B"
                // added to whatever tags it already holds.
                var updateRoleMap = Builders<UserRoleMap>.Update.PushEach(x => x.Tags,organizationIds);

                await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<UserRoleMap>(nameof(UserRoleMap) + "s")
                     .UpdateManyAsync(filterRoleMapCheck, updateRoleMap);
                return new SizeUserRoleResponse
                {
                    Sized = true
                };
            }

            return new SizeUserRoleResponse
            {
                Sized = false,
                Info = "Error"
            };
        }

    /// <summary>
    /// Resolves the person's id from the email, loads that person and makes `organizationId` their
    /// default organization with the given role. Both branches return false.
    /// </summary>
    public async Task<bool> PutOrganizationInPerson(string email, string organizationId, string role)
        {
            var checkPersonId = await CheckIfThePersonExist(email);

            var person = (await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<Person>(nameof(Person) + "s").FindAsync(x=>
                x.ItemId == checkPersonId)).FirstOrDefault();
            
            var filter = Builders<Person>.Filter.Eq(x => x.ItemId, checkPersonId);

            // With no organization list, or an empty one, a single entry is pushed and marked as
            // the default.
            if (person.OrganizationList == null || person.OrganizationList.Count() == 0)
            {
                var updatePerson = Builders<Person>.Update
                                    .Push(x => x.OrganizationList, new OrganizationList()
                                    {
                                        OrganizationId = organizationId,
                                        OrganizationName = await GetNameOfOrganizationById(organizationId),
                                        Role = role,
                                        IsDefaultOrganization = true
                                    });

                await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<Person>(nameof(Person) + "s")
               .UpdateOneAsync(filter,updatePerson);
                return false;
            }
            else
            {
                // Drops any existing entry for the same organization, so adding an organization
                // again replaces its entry. For example, [A (default), B] with B re-added as role
                // r becomes [A (not default), B (r, default)].
                var organizationList = person.OrganizationList.Where(x => x.OrganizationId != organizationId).ToList();
                organizationList.ForEach(x => { x.IsDefaultOrganization = false; });
                organizationList.Add(new OrganizationList()
                {
                    OrganizationId = organizationId,
                    OrganizationName = await GetNameOfOrganizationById(organizationId),
                    Role = role,
                    IsDefaultOrganization = true
                });

                // `Set` writes the whole rebuilt list, replacing the stored one in a single
                // update.
                var updatePerson = Builders<Person>.Update.Set(x => x.OrganizationList,organizationList);
                await _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<Person>(nameof(Person) + "s")
                    .UpdateOneAsync(filter, updatePerson);
            }

            return false;
        }

    }
}
