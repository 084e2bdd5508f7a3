/*
 * Stores and reads the tenant's MongoDB data on users, persons, role maps, organizations, feature
 * licences, client credentials, leads, workflow copies and shared entities. Every query here goes
 * through GetTenantDataContext, and collection names are mostly the entity type name plus "s". The
 * caller's organization and user come from the security context. Several methods take MongoDB
 * filters as JSON text. Workflow copying needs a fixed call order: CopyWorkFlowEntity creates the
 * instance under the new id, CopyEmailTemplet reads that new instance and returns a map from old
 * to new template id, and CopyWorkFlowLog uses that map.
 */
using System.Text.RegularExpressions;
using Arc.Licensing.Management.Contracts;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using Dalsalix.Arc.Entities.ArcETL;
using Dalsalix.Arc.Entities.ArcLead;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Torvera;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Genesis.Framework.PDS.Entity;

namespace Dalsalix.Blocks.Business.Signature.Services.DataContext
{
    /// <summary>
    /// The rest of RequestRepository: its constructor and the members of IRequestRepository that
    /// RequestRepository.cs does not hold. Members that ArcBusinessRepository already holds are
    /// passed on to it.
    /// </summary>
    public partial class RequestRepository
    {
        /// <summary>
        /// The four collaborators are set once in the constructor and never replaced.
        /// </summary>
        private readonly IBlocksMongoDbDataContextProvider _blocksMongoDbDataContextProvider;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly IArcBusinessRepository _arcBusinessRepository;
        private readonly IExternalRepository _externalRepository;

        public RequestRepository(IBlocksMongoDbDataContextProvider blocksMongoDbDataContextProvider, ISecurityContextProvider securityContextProvider, IArcBusinessRepository arcBusinessRepository,
            IExternalRepository externalRepository)
        {
            _blocksMongoDbDataContextProvider = blocksMongoDbDataContextProvider;
            _securityContextProvider = securityContextProvider;
            _arcBusinessRepository = arcBusinessRepository;
            _externalRepository = externalRepository;
        }

        /// <summary>
        /// Regex.Escape makes the search text literal, and "i" makes the match ignore case. A
        /// search for "a.b" matches only text containing "a.b", and the dot is not a wildcard.
        /// </summary>
        private static BsonRegularExpression ContainsText(string text)
        {
            return new BsonRegularExpression(Regex.Escape(text), "i");
        }

        /// <summary>
        /// Narrows the lead filter by the search key (first name, last name or email, case-insensitive)
        /// and by the custom filter, a MongoDB filter in JSON.
        /// </summary>
        private static FilterDefinition<ArcLead> FilterBySearchKeyWithCustomFilter(FilterDefinition<ArcLead> filter, string searchKey, string customFilter)
        {
            // The three name and email conditions are ORed together and then ANDed onto the
            // incoming filter. A lead matches when any one of those fields contains the key.
            var builder = Builders<ArcLead>.Filter;
            if (!string.IsNullOrWhiteSpace(searchKey))
                filter &= builder.Regex(x => x.FirstName, ContainsText(searchKey)) | builder.Regex(x => x.LastName, ContainsText(searchKey)) | builder.Regex(x => x.Email, ContainsText(searchKey));
            if (!string.IsNullOrWhiteSpace(customFilter))
                filter &= (FilterDefinition<ArcLead>)customFilter;
            return filter;
        }

        /// <summary>
        /// Passes the command unchanged, with the same type arguments, to
        /// GetUsersForSuperByOrgIdCommand.
        /// </summary>
        public Task<(IEnumerable<U>, long)> GetArcUsersForSuperByOrgId<T, U>(GetUsersForSuperByOrgIdCommand command)
        {
            return GetUsersForSuperByOrgIdCommand<T, U>(command);
        }

        #region Users, persons and role maps

        /// <summary>
        /// The id of the user with this user name or email, or an empty string.
        /// </summary>
        public async Task<string> CheckIfTheUserExist(string email)
        {
            // Matches either the user name or the email. When several users match, the first one
            // found is used.
            var user = await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<User>(nameof(User) + "s")
                .Find(x => x.UserName == email || x.Email == email).FirstOrDefaultAsync();
            return user == null ? string.Empty : user.ItemId;
        }

        /// <summary>
        /// Only checks existence, by the CreatedBy link from person to user.
        /// </summary>
        public Task<bool> CheckIfThePersonExistByUserId(string userId)
        {
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<Person>(nameof(Person) + "s")
                .Find(x => x.CreatedBy == userId).AnyAsync();
        }

        /// <summary>
        /// Passes the call straight to the ArcBusinessRepository.
        /// </summary>
        public Task<bool> CheckOrganizationSpecificRoleExist(string userId, string organizationId)
        {
            return _arcBusinessRepository.CheckOrganizationSpecificRoleExist(userId, organizationId);
        }

        /// <summary>
        /// True when the person is active and belongs to the organization.
        /// </summary>
        public Task<bool> CheckIsUserActive(string personId, string organizationId)
        {
            // Both conditions are required, so an inactive person who is in the organization gives
            // false, as does an active person who is outside it.
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<Person>(nameof(Person) + "s")
                .Find(x => x.ItemId == personId && x.Active && x.OrganizationList.Any(o => o.OrganizationId == organizationId)).AnyAsync();
        }

        public async Task<string> GetPersonIdFromLogInLinks(string linkId)
        {
            // An empty string, not null, is returned both when the link is missing and when it has
            // no PersonId.
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<LogInLink>(nameof(LogInLink) + "s")
                .Find(x => x.ItemId == linkId).FirstOrDefaultAsync())?.PersonId ?? string.Empty;
        }

        /// <summary>
        /// The person of a user is the one the user created.
        /// </summary>
        public Task<Person> GetPersonByUserId(string userId)
        {
            // The first person found is returned when the user created several.
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<Person>(nameof(Person) + "s")
                .Find(x => x.CreatedBy == userId).FirstOrDefaultAsync();
        }

        public Task<Person> GetPersonByEmailOrganizationId(string organizationId, string email)
        {
            // Email is matched exactly; the person must also list the organization.
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<Person>(nameof(Person) + "s")
                .Find(x => x.Email == email && x.OrganizationList.Any(o => o.OrganizationId == organizationId)).FirstOrDefaultAsync();
        }

        public Task<List<Person>> GetPersonsByEmail(string email)
        {
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<Person>(nameof(Person) + "s")
                .Find(x => x.Email == email).ToListAsync();
        }

        public Task<List<Person>> GetPersonsBySearchKey(string searchKey, bool searchByName, string organizationId, int skip, int limit, string role)
        {
            // The arguments are passed in a different order, with organization and role first, so
            // a change to either signature must keep this mapping right.
            return GetUserByOrganizationId(organizationId, role, searchKey, searchByName, skip, limit);
        }

        public Task<User> GetUser(string userId)
        {
            return _arcBusinessRepository.GetUser(userId);
        }

        public Task<User> GetUserByPersonCreatedByAndEmail(string createdBy, string email)
        {
            // The person's CreatedBy is compared with the user's ItemId, so createdBy must carry a
            // user id. The email may match either Email or UserName.
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<User>(nameof(User) + "s")
                .Find(x => x.ItemId == createdBy && (x.Email == email || x.UserName == email)).FirstOrDefaultAsync();
        }

        /// <summary>
        /// The user's role in the caller's organization ("admin_&lt;org&gt;" or "user_&lt;org&gt;"), or an
        /// empty string.
        /// </summary>
        public async Task<string> GetRoleOfAUser(string userId)
        {
            // The role is resolved for the caller's organization, not for the organization of the
            // user being checked.
            var organizationId = _securityContextProvider.GetSecurityContext().OrganizationId;
            // A missing user, or one without roles, is treated as having no roles.
            var roles = (await GetUser(userId))?.Roles ?? Array.Empty<string>();
            // The admin role is tested first, so a user holding both "admin_X" and "user_X" gets
            // "admin_X". A user with neither gets an empty string.
            return new[] { $"admin_{organizationId}", $"user_{organizationId}" }.FirstOrDefault(roles.Contains) ?? string.Empty;
        }

        public Task<List<string>> GetUserRoles(string userId)
        {
            return _arcBusinessRepository.GetUserRoles(userId);
        }

        /// <summary>
        /// Replaces the user's roles with the given list.
        /// </summary>
        public async Task<bool> UpdateUserRoles(string userId, List<string> roles)
        {
            // The whole Roles array is overwritten with the given list. The result is true once
            // acknowledged, even when no user has the id.
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<User>(nameof(User) + "s")
                .UpdateOneAsync(x => x.ItemId == userId, Builders<User>.Update.Set(x => x.Roles, roles.ToArray()))).IsAcknowledged;
        }

        public Task<bool> UpdateUserRoles(User user)
        {
            // user.Roles must not be null, since ToList would throw.
            return UpdateUserRoles(user.ItemId, user.Roles.ToList());
        }

        public Task<bool> UpdateUser(User user)
        {
            return _arcBusinessRepository.UpdateUser(user);
        }

        /// <summary>
        /// Writes the caller's own names onto the person the user created and onto the user.
        /// </summary>
        public async Task UpdateUserSelf(DalsalixBlocks.Uam.Commands.UpdateUserCommand command)
        {
            // The display name is the first and last name joined by one space, so first name A and
            // last name B give "A B".
            var displayName = $"{command.FirstName} {command.LastName}";
            // The person is updated before the user, in two separate writes. If the second write
            // fails, the person keeps the new names while the user keeps the old display name.
            await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<Person>(nameof(Person) + "s")
                .UpdateOneAsync(x => x.CreatedBy == command.UserId, Builders<Person>.Update
                .Set(x => x.Salutation, command.Salutation).Set(x => x.FirstName, command.FirstName)
                .Set(x => x.LastName, command.LastName).Set(x => x.DisplayName, displayName));
            await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<User>(nameof(User) + "s")
                .UpdateOneAsync(x => x.ItemId == command.UserId, Builders<User>.Update.Set(x => x.DisplayName, displayName));
        }

        public Task<bool> UpdatePerson(Person person)
        {
            return _arcBusinessRepository.SetPerson(person);
        }

        public async Task<bool> UpdatePersonRoles(string userId, List<string> roles)
        {
            // The person is matched by CreatedBy, so userId must be the user's id, not the
            // person's. Its whole Roles array is replaced.
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<Person>(nameof(Person) + "s")
                .UpdateOneAsync(x => x.CreatedBy == userId, Builders<Person>.Update.Set(x => x.Roles, roles.ToArray()))).IsAcknowledged;
        }

        public async Task<bool> UpdatePersonOrganizationList(Person person)
        {
            // Only OrganizationList is written; the person's other fields are left untouched.
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<Person>(nameof(Person) + "s")
                .UpdateOneAsync(x => x.ItemId == person.ItemId, Builders<Person>.Update.Set(x => x.OrganizationList, person.OrganizationList))).IsAcknowledged;
        }

        public async Task<bool> UpdatePersonOrganizationListWithRoles(Person person)
        {
            // Writes OrganizationList and Roles together in one update, so the two stay consistent
            // with each other.
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<Person>(nameof(Person) + "s")
                .UpdateOneAsync(x => x.ItemId == person.ItemId, Builders<Person>.Update
                .Set(x => x.OrganizationList, person.OrganizationList).Set(x => x.Roles, person.Roles))).IsAcknowledged;
        }

        public Task<bool> PutOrganizationInPerson(string email, string organizationId, string role)
        {
            return _arcBusinessRepository.PutOrganizationInPerson(email, organizationId, role);
        }

        public Task<bool> PutOrganizationTagsInUserRoleMap(string userId, string organizationId, string[] roles)
        {
            return _arcBusinessRepository.PutOrganizationTagsInUserRoleMap(userId, organizationId, roles);
        }

        public Task<bool> GenerateUserRoleMapForUserForFirstTimeNewOrganizarion(string userId, string organizationId)
        {
            return _arcBusinessRepository.GenerateUserRoleMapForUserForFirstTimeNewOrganizarion(userId, organizationId);
        }

        public Task<bool> GenerateUserRoleMapForUserForANewOrganizarion(string userId, string organizationId)
        {
            return _arcBusinessRepository.GenerateUserRoleMapForUserForANewOrganizarion(userId, organizationId);
        }

        /// <summary>
        /// Adds the organization to the Tags of the user's role maps named by the roles.
        /// </summary>
        public async Task<bool> InsertTagsUserRoleMap(string userId, string organizationId, List<string> roles)
        {
            // AddToSet adds the organization at most once per role map, so repeating the call
            // changes nothing. Role maps whose RoleName is not in roles are left as they are.
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<UserRoleMap>(nameof(UserRoleMap) + "s")
                .UpdateManyAsync(x => x.UserId == userId && roles.Contains(x.RoleName), Builders<UserRoleMap>.Update.AddToSet(x => x.Tags, organizationId))).IsAcknowledged;
        }

        /// <summary>
        /// Removes the organization from the Tags of all the user's role maps.
        /// </summary>
        public async Task<bool> DeleteTagsUserRoleMap(string userId, string organizationId)
        {
            // Pull removes every occurrence of the organization from the Tags of each of the
            // user's role maps, whatever the role.
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<UserRoleMap>(nameof(UserRoleMap) + "s")
                .UpdateManyAsync(x => x.UserId == userId, Builders<UserRoleMap>.Update.Pull(x => x.Tags, organizationId))).IsAcknowledged;
        }

        public Task<List<UserRoleMap>> GetUserRoleMapDetails(string userId)
        {
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<UserRoleMap>(nameof(UserRoleMap) + "s")
                .Find(x => x.UserId == userId).ToListAsync();
        }

        public async Task<bool> InsertRoleMapDetails(List<UserRoleMap> userRoleMaps)
        {
            // An empty list is skipped, so no insert with zero documents is sent; the result is
            // true either way.
            if (userRoleMaps.Any())
            {
                await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                    .GetCollection<UserRoleMap>(nameof(UserRoleMap) + "s")
                    .InsertManyAsync(userRoleMaps);
            }
            return true;
        }

        public async Task<bool> UpdateRoleMapDetails(List<UserRoleMap> userRoleMaps)
        {
            // Each map is replaced separately and in order, without upsert. Maps whose ItemId is
            // not stored are silently skipped, and the result is always true.
            foreach (var userRoleMap in userRoleMaps)
            {
                await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                    .GetCollection<UserRoleMap>(nameof(UserRoleMap) + "s")
                    .ReplaceOneAsync(x => x.ItemId == userRoleMap.ItemId, userRoleMap);
            }
            return true;
        }

        public async Task<bool> DeleteRoleMapDetails(List<UserRoleMap> userRoleMaps)
        {
            // Deletion is by ItemId only; the other fields of the given maps are ignored.
            var itemIds = userRoleMaps.Select(x => x.ItemId).ToList();
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<UserRoleMap>(nameof(UserRoleMap) + "s")
                .DeleteManyAsync(x => itemIds.Contains(x.ItemId))).IsAcknowledged;
        }

        /// <summary>
        /// The connection from the user to its person.
        /// </summary>
        public Task<Connection> GetConnectionByUserId(string userId)
        {
            // Only connections whose parent is a User are considered, so a connection from another
            // entity type with the same id is not returned.
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<Connection>(nameof(Connection) + "s")
                .Find(x => x.ParentEntityID == userId && x.ParentEntityName == nameof(User)).FirstOrDefaultAsync();
        }

        public async Task<bool> UpdatePersonConnection(string userId, Connection connection)
        {
            // Only the child entity id is changed; the connection is found by the same user-parent
            // rule as GetConnectionByUserId.
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<Connection>(nameof(Connection) + "s")
                .UpdateOneAsync(x => x.ParentEntityID == userId && x.ParentEntityName == nameof(User),
                Builders<Connection>.Update.Set(x => x.ChildEntityID, connection.ChildEntityID))).IsAcknowledged;
        }

        public async Task<bool> InsertPerson(List<Person> persons)
        {
            // All persons go in a single insert call, and the result is true whenever it
            // completes.
            await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<Person>(nameof(Person) + "s")
                .InsertManyAsync(persons);
            return true;
        }

        public async Task<bool> InsertInPersonBackup(List<Person> persons)
        {
            // Backups use the same Person shape but a fixed collection name that does not follow
            // the type-name rule.
            await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<Person>("PersonBackups")
                .InsertManyAsync(persons);
            return true;
        }

        public async Task<bool> DeletePersons(List<string> personIds)
        {
            // Persons are removed by ItemId. The result is true once acknowledged, even with no
            // match.
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<Person>(nameof(Person) + "s")
                .DeleteManyAsync(x => personIds.Contains(x.ItemId))).IsAcknowledged;
        }

        /// <summary>
        /// Keeps the run record of the role map repair.
        /// </summary>
        public Task InserDratatia(GenerateUserRoleMapCommand command)
        {
            // The command itself is the stored document, in the collection named after
            // UserDratatiaInsurance.
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<UserDratatiaInsurance>(nameof(UserDratatiaInsurance) + "s")
                .InsertOneAsync(command);
        }

        /// <summary>
        /// Sets two-factor sign-in of the calling user.
        /// </summary>
        public async Task<bool> EnableDisableUser2Fa(bool enable)
        {
            // Always acts on the calling user from the security context, never on a user chosen by
            // id.
            var userId = _securityContextProvider.GetSecurityContext().UserId;
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<User>(nameof(User) + "s")
                .UpdateOneAsync(x => x.ItemId == userId, Builders<User>.Update.Set(x => x.TwoFactorEnabled, enable))).IsAcknowledged;
        }

        /// <summary>
        /// Deactivates the user and tags it as marked for scheduled deletion, the tag that
        /// CancelAccountDeletion takes off again.
        /// </summary>
        public async Task<bool> DisableUserForDeletion(string userId)
        {
            // A single update both deactivates the user and adds the tag. AddToSet keeps the tag
            // from being added twice when the call repeats.
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<User>(nameof(User) + "s")
                .UpdateOneAsync(x => x.ItemId == userId, Builders<User>.Update.Set(x => x.Active, false)
                .AddToSet(x => x.Tags, Contacts.Constants.Marked_For_Scheduled_Deletion))).IsAcknowledged;
        }

        /// <summary>
        /// Person methods match CreatedBy, while user methods match ItemId, so the same user id
        /// deactivates or reactivates both records.
        /// </summary>
        public async Task<bool> DeactivatePersonAsync(string userId)
        {
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<Person>(nameof(Person) + "s")
                .UpdateOneAsync(x => x.CreatedBy == userId, Builders<Person>.Update.Set(x => x.Active, false))).IsAcknowledged;
        }

        public async Task<bool> DeactivateUserAsync(string userId)
        {
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<User>(nameof(User) + "s")
                .UpdateOneAsync(x => x.ItemId == userId, Builders<User>.Update.Set(x => x.Active, false))).IsAcknowledged;
        }

        public async Task<bool> ReactivatePersonAsync(string userId)
        {
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<Person>(nameof(Person) + "s")
                .UpdateOneAsync(x => x.CreatedBy == userId, Builders<Person>.Update.Set(x => x.Active, true))).IsAcknowledged;
        }

        public async Task<bool> ReactivateUserAsync(string userId)
        {
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<User>(nameof(User) + "s")
                .UpdateOneAsync(x => x.ItemId == userId, Builders<User>.Update.Set(x => x.Active, true))).IsAcknowledged;
        }

        /// <summary>
        /// Returns true whenever the insert completes.
        /// </summary>
        public async Task<bool> InsertArcDeactivatedUser(ArcDeactivatedUser deactivatedUser)
        {
            await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<ArcDeactivatedUser>(nameof(ArcDeactivatedUser) + "s")
                .InsertOneAsync(deactivatedUser);
            return true;
        }

        public Task<ArcDeactivatedUser> GetArcDeactivatedUser(string itemId)
        {
            // Returns null when no record has the id.
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<ArcDeactivatedUser>(nameof(ArcDeactivatedUser) + "s")
                .Find(x => x.ItemId == itemId).FirstOrDefaultAsync();
        }

        /// <summary>
        /// The deactivated users of the caller's organization that match the search filters.
        /// </summary>
        private FilterDefinition<ArcDeactivatedUser> DeactivatedUsersFilter(GetDeactivateUsersCommand command)
        {
            // Always limited to the caller's organization. The display name is a case-insensitive
            // literal substring match, while the email must match exactly, case included.
            var builder = Builders<ArcDeactivatedUser>.Filter;
            var filter = builder.Eq(x => x.OrganizationId, _securityContextProvider.GetSecurityContext().OrganizationId);
            if (!string.IsNullOrWhiteSpace(command.SearchFilters?.DisplayName))
                filter &= builder.Regex(x => x.AdditionalInfo.DisplayName, ContainsText(command.SearchFilters.DisplayName));
            if (!string.IsNullOrWhiteSpace(command.SearchFilters?.Email))
                filter &= builder.Eq(x => x.Email, command.SearchFilters.Email);
            return filter;
        }

        public Task<List<ArcDeactivatedUser>> GetArcDeactivatedUsers(GetDeactivateUsersCommand command)
        {
            // With no OrderBy given, results are sorted by CreateDate. The field name is used as
            // given, with no check that it exists.
            var orderBy = string.IsNullOrWhiteSpace(command.OrderBy) ? nameof(ArcDeactivatedUser.CreateDate) : command.OrderBy;
            // Only "DESC", in any letter case, sorts descending; every other value, including
            // null, sorts ascending.
            var sort = command.SortOrder?.ToUpper() == "DESC" ? Builders<ArcDeactivatedUser>.Sort.Descending(orderBy) : Builders<ArcDeactivatedUser>.Sort.Ascending(orderBy);
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<ArcDeactivatedUser>(nameof(ArcDeactivatedUser) + "s")
                .Find(DeactivatedUsersFilter(command)).Sort(sort)
                .Skip(command.PageLimit * command.PageNumber).Limit(command.PageLimit).ToListAsync();
        }

        public Task<long> GetArcDeactivatedUsersCount(GetDeactivateUsersCommand command)
        {
            // Uses the same filter as the page query, so the total matches the pages.
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<ArcDeactivatedUser>(nameof(ArcDeactivatedUser) + "s")
                .CountDocumentsAsync(DeactivatedUsersFilter(command));
        }

        public async Task<bool> RemoveArcDeactivatedUser(string itemId)
        {
            // True only when a record was removed.
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<ArcDeactivatedUser>(nameof(ArcDeactivatedUser) + "s")
                .DeleteOneAsync(x => x.ItemId == itemId)).DeletedCount > 0;
        }

        public Task<bool> UsersExistWithOrganizationId(List<string> userIds, string organizationId)
        {
            // The arguments are passed in the other order, with organization first.
            return CheckUserCanAccessOrganization(organizationId, userIds);
        }

        #endregion

        #region Organizations, features and configuration

        public Task<ArcCompany> GetOrganization(string organizationId)
        {
            // The organization is loaded through the ArcBusinessRepository's lead lookup.
            return _arcBusinessRepository.GetArcCompanyForLead(organizationId);
        }

        public Task<string> GetNameOfOrganizationById(string id)
        {
            return _arcBusinessRepository.GetNameOfOrganizationById(id);
        }

        public async Task<bool> UpdateArcCompanyLanguage(string organizationId, string language)
        {
            // Only the Language field is set. True once acknowledged, even when no company
            // matched.
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<ArcCompany>(nameof(ArcCompany) + "s")
                .UpdateOneAsync(x => x.ItemId == organizationId, Builders<ArcCompany>.Update.Set(x => x.Language, language))).IsAcknowledged;
        }

        public Task<List<ArcFeature>> GetArcFeatures(ArcFeatureCommand command = null) => _arcBusinessRepository.GetArcFeatures(command);

        /// <summary>
        /// The feature licences of the caller's organization that are licensed and not expired.
        /// </summary>
        public async Task<IEnumerable<ArcFeatureLicensing>> GetLicensedArcFeatureLicensings()
        {
            // Both the organization and the clock are read once, before the query is built.
            var organizationId = _securityContextProvider.GetSecurityContext().OrganizationId;
            var now = DateTime.UtcNow;
            return await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<ArcFeatureLicensing>(nameof(ArcFeatureLicensing) + "s")
                .Find(x => x.OrganizationId == organizationId && x.IsLicensed && (!x.HasExpiryDate || x.ExpiryDate > now)).ToListAsync();
        }

        public Task<MicroservicesConfig> GetMicroservicesConfig()
        {
            // Returns the first configuration document with no sort, or null when the collection
            // is empty.
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<MicroservicesConfig>(nameof(MicroservicesConfig) + "s")
                .Find(_ => true).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Account deletion is enabled when the tenant's microservices configuration allows it.
        /// </summary>
        public async Task<bool> IsAccountDeletionEnabled()
        {
            // A missing configuration means deletion is disabled.
            return (await GetMicroservicesConfig())?.IsAllowedToDeleteUserPermanently ?? false;
        }

        public Task<ArcEtlConfiguration> GetEtlConfiguration()
        {
            // Returns the first ETL configuration with no sort, or null when none exists.
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<ArcEtlConfiguration>(nameof(ArcEtlConfiguration) + "s")
                .Find(_ => true).FirstOrDefaultAsync();
        }

        public Task<List<CountryInfo>> GetAllCountryInfo()
        {
            // Passes the call straight to the ArcBusinessRepository.
            return _arcBusinessRepository.GetAllCountryInfo();
        }

        #endregion

        #region Client secrets

        /// <summary>
        /// Stores a client credential of the caller's organization with the given role and tags.
        /// </summary>
        public async Task<ClientSecretResponse> GenerateClientSecret(string clientId, string clientSecret, string role, string[] tags)
        {
            // The client id becomes the credential's ItemId and the secret is stored exactly as
            // passed in. Organization and creator come from the caller's context.
            var context = _securityContextProvider.GetSecurityContext();
            await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<ClientCredential>(nameof(ClientCredential) + "s")
                .InsertOneAsync(new ClientCredential
            {
                ItemId = clientId,
                ClientSecret = clientSecret,
                OrganizationId = context.OrganizationId,
                Roles = new[] { role },
                Tags = tags,
                CreatedBy = context.UserId,
                CreateDate = DateTime.UtcNow
            });
            // The response echoes both the id and the secret back to the caller.
            return new ClientSecretResponse(true, "Client secret created") { ClientId = clientId, ClientSecret = clientSecret };
        }

        /// <summary>
        /// Action true activates the client, false marks it inactive; stored as IsMarkedToDelete,
        /// the opposite of the Active flag that GetClientSecret reports.
        /// </summary>
        public async Task<ActiveDeactiveClientSecretResponse> ActiveDeactiveClientSecret(ActiveDeactiveClientSecretCommand command)
        {
            // The flag is stored inverted: Action true writes IsMarkedToDelete false, and Action
            // false writes true.
            var result = await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<ClientCredential>(nameof(ClientCredential) + "s")
                .UpdateOneAsync(x => x.ItemId == command.ClientId, Builders<ClientCredential>.Update.Set(x => x.IsMarkedToDelete, !command.Action));
            // MatchedCount decides the result, so repeating an activation still reports "Client
            // activated".
            return result.MatchedCount > 0
                ? new ActiveDeactiveClientSecretResponse { Success = true, Message = command.Action ? "Client activated" : "Client deactivated" }
                : new ActiveDeactiveClientSecretResponse { Success = false, Message = "Client not found" };
        }

        public async Task<ClientSecretResponse> DeleteClientSecret(string clientId)
        {
            var result = await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<ClientCredential>(nameof(ClientCredential) + "s")
                .DeleteOneAsync(x => x.ItemId == clientId);
            // An unknown client id gives a failure response instead of throwing.
            return result.DeletedCount > 0 ? new ClientSecretResponse(true, "Client secret deleted") { ClientId = clientId } : new ClientSecretResponse(false, "Client not found");
        }

        #endregion

        #region Leads

        /// <summary>
        /// The id of a lead with this email, in the caller's organization unless all organizations
        /// are searched, or an empty string.
        /// </summary>
        public async Task<string> CheckIfTheLeadExistsWithEmail(string email, bool searchAllOrganizations)
        {
            // With searchAllOrganizations set, the organization condition is skipped and a lead
            // from any organization can be returned. The email must equal one of the lead's
            // addresses exactly.
            var organizationId = _securityContextProvider.GetSecurityContext().OrganizationId;
            var lead = await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<ArcLead>(nameof(ArcLead) + "s")
                .Find(x => (searchAllOrganizations || x.OrganizationId == organizationId) && x.Emails.Any(e => e.Email == email)).FirstOrDefaultAsync();
            return lead?.ItemId ?? string.Empty;
        }

        /// <summary>
        /// Torvera leads are searched across the whole tenant, with no organization condition. An
        /// empty string means no lead was found.
        /// </summary>
        public async Task<string> CheckIfTorveraLeadExistsWithEmail(string email)
        {
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<TorveraLead>(nameof(TorveraLead) + "s")
                .Find(x => x.Emails.Any(e => e.Email == email)).FirstOrDefaultAsync())?.ItemId ?? string.Empty;
        }

        /// <summary>
        /// The phone must equal a stored number exactly, so formatting differences prevent a match.
        /// </summary>
        public async Task<string> CheckIfTorveraLeadExistsWithPhone(string phone)
        {
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<TorveraLead>(nameof(TorveraLead) + "s")
                .Find(x => x.PhoneNumbers.Any(p => p.Phone == phone)).FirstOrDefaultAsync())?.ItemId ?? string.Empty;
        }

        /// <summary>
        /// Searches the collection of unsubscribed and deleted Torvera leads, not the active ones.
        /// </summary>
        public async Task<string> CheckIfUnsubscribedDeletedTorveraLeadExistsWithEmail(string email)
        {
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<TorveraUnsubscribedDeletedLead>(nameof(TorveraUnsubscribedDeletedLead) + "s")
                .Find(x => x.Emails.Any(e => e.Email == email)).FirstOrDefaultAsync())?.ItemId ?? string.Empty;
        }

        /// <summary>
        /// Same exact phone match as CheckIfTorveraLeadExistsWithPhone, but over the unsubscribed
        /// and deleted leads.
        /// </summary>
        public async Task<string> CheckIfUnsubscribedDeletedTorveraLeadExistsWithPhone(string phone)
        {
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<TorveraUnsubscribedDeletedLead>(nameof(TorveraUnsubscribedDeletedLead) + "s")
                .Find(x => x.PhoneNumbers.Any(p => p.Phone == phone)).FirstOrDefaultAsync())?.ItemId ?? string.Empty;
        }

        /// <summary>
        /// Null when no customer has this id.
        /// </summary>
        public Task<TorveraLead> GetTorveraCustomer(string itemId)
        {
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<TorveraLead>(nameof(TorveraLead) + "s")
                .Find(x => x.ItemId == itemId).FirstOrDefaultAsync();
        }

        public async Task<bool> UpsertTorveraCustomers(TorveraLead torveraLead)
        {
            // Writes through the external repository rather than this tenant context. The result
            // is true whenever the call completes, and failures surface as exceptions.
            await _externalRepository.UpsertTorveraLead(torveraLead);
            return true;
        }

        public async Task<bool> AddLabelToLeads(IList<string> leadIds, IList<string> tags)
        {
            // AddToSetEach adds each tag at most once per lead, so tags a lead already has are not
            // duplicated.
            return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<ArcLead>(nameof(ArcLead) + "s")
                .UpdateManyAsync(x => leadIds.Contains(x.ItemId), Builders<ArcLead>.Update.AddToSetEach(x => x.MetaTags, tags))).IsAcknowledged;
        }

        /// <summary>
        /// Moves the leads into the deleted-leads collection, from where UndoDeletedLeads brings them
        /// back.
        /// </summary>
        public Task<bool> DeleteTheLeads(IList<string> leadIds)
        {
            var leads = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcLead>(nameof(ArcLead) + "s");
            // Deleted leads live in a collection named after the type plus "sDeleted", next to the
            // live leads collection.
            var deletedLeads = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcLead>(nameof(ArcLead) + "sDeleted");
            return MoveLeads(leadIds, leads, deletedLeads);
        }

        public Task<bool> UndoDeletedLeads(IList<string> leadIds)
        {
            var leads = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcLead>(nameof(ArcLead) + "s");
            var deletedLeads = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcLead>(nameof(ArcLead) + "sDeleted");
            // The same move as DeleteTheLeads, with source and destination swapped.
            return MoveLeads(leadIds, deletedLeads, leads);
        }

        private static async Task<bool> MoveLeads(IList<string> leadIds, IMongoCollection<ArcLead> from, IMongoCollection<ArcLead> to)
        {
            // Ids that are not in the source collection are skipped silently.
            var leads = await from.Find(x => leadIds.Contains(x.ItemId)).ToListAsync();
            // Returns false, with no write, when none of the ids is found.
            if (leads.Count == 0) return false;
            // The copy is inserted before the originals are deleted. If the insert throws, the
            // delete is never reached and the leads stay where they were.
            await to.InsertManyAsync(leads);
            await from.DeleteManyAsync(x => leadIds.Contains(x.ItemId));
            return true;
        }

        /// <summary>
        /// One page of the leads with timeline that match the campaign filter (MongoDB filter in
        /// JSON), with the total count.
        /// </summary>
        public async Task<(IEnumerable<ArcLeadAndTimeLineProjected>, long)> RunCampaignFilterOnArcLeadAndTimeLine(RunCampaignFilterCommand command)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<BsonDocument>("ArcLeadAndTimeLines");
            // The JSON text becomes a filter through the driver's implicit conversion; the same
            // filter serves both the page query and the count.
            var filter = (FilterDefinition<BsonDocument>)command.Filter;
            // Pages count from zero. With PageSize 50, PageNumber 1 skips 50 documents, and each
            // document is deserialized into the projected type.
            var data = await collection.Find(filter).Skip(command.PageNumber * command.PageSize).Limit(command.PageSize)
                .Project(Builders<BsonDocument>.Projection.As<ArcLeadAndTimeLineProjected>()).ToListAsync();
            // The count covers every match, not only the page.
            return (data, await collection.CountDocumentsAsync(filter));
        }

        /// <summary>
        /// The distinct values of the property over the documents of the entity collection that
        /// match the filter (MongoDB filter in JSON).
        /// </summary>
        public async Task<IEnumerable<object>> FindDisctinctPropertyValues(string filter, string entity, string propertyName)
        {
            // The entity name is used as the collection name as given, with no "s" added, unlike
            // GetEntityById.
            var values = await (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<BsonDocument>(entity)
                .DistinctAsync<BsonValue>(propertyName, filter)).ToListAsync();
            // Each BSON value is turned into its plain .NET counterpart before being returned.
            return values.Select(BsonTypeMapper.MapToDotNetValue);
        }

        #endregion

        #region Workflow copy

        /// <summary>
        /// Collection names are built from the workflow copy type names plus "s".
        /// </summary>
        private const string WorkflowInstances = nameof(WorkflowCopy.WorkflowInstence) + "s";
        private const string WorkflowInstanceActivityLogs = nameof(WorkflowCopy.WorkflowInstanceActivityLog) + "s";

        /// <summary>
        /// Stores a copy of the workflow instance under the new instance id; false when the instance
        /// does not exist.
        /// </summary>
        public async Task<bool> CopyWorkFlowEntity(SkipWorkFlowCommand command, SkipWorkFlowResponse skipWorkFlowResponse)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<BsonDocument>(WorkflowInstances);
            // The instance is read as a raw document, so every field is copied, including ones
            // without a property on a type.
            var instance = await collection.Find(Builders<BsonDocument>.Filter.Eq("_id", command.WorkFlowInstanceId)).FirstOrDefaultAsync();
            if (instance == null) return false;
            // Only _id changes. The original stays in place, and the copy is inserted next to it
            // under the new instance id.
            instance["_id"] = skipWorkFlowResponse.WorkFlowInstanceId;
            await collection.InsertOneAsync(instance);
            return true;
        }

        /// <summary>
        /// Copies the email templates that the copied workflow instance's data context names under new
        /// ids, points the copy at them and returns the map from old to new id. The instance is read as
        /// stored, with the workflow service's ActivityType as it is.
        /// </summary>
        public async Task<Dictionary<string, string>> CopyEmailTemplet(SkipWorkFlowCommand command, SkipWorkFlowResponse skipWorkFlowResponse)
        {
            // Maps each old template id to the new id of its copy; an empty map means no template
            // was copied.
            var guidValues = new Dictionary<string, string>();
            var instances = _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<BsonDocument>(WorkflowInstances);
            // Reads the copy made by CopyWorkFlowEntity under the new instance id, so that method
            // must run first.
            var copy = await instances.Find(Builders<BsonDocument>.Filter.Eq("_id", skipWorkFlowResponse.WorkFlowInstanceId)).FirstOrDefaultAsync();
            // Each DataContext entry keeps its content under "v"; only entries whose EntityName is
            // "EmailTemplate" are kept. These are references into the copy, so later edits to them
            // change the copy itself.
            var templateContexts = (copy?.GetValue("DataContext", BsonNull.Value) as BsonArray ?? new BsonArray())
                .Select(x => x["v"]).OfType<BsonDocument>().Where(x => x.GetValue("EntityName", BsonNull.Value) == "EmailTemplate").ToList();
            var templates = _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<BsonDocument>("EmailTemplates");
            // Each referenced template is fetched once, however many entries name it.
            foreach (var template in await templates.Find(Builders<BsonDocument>.Filter.In("_id", templateContexts.Select(x => x["ItemId"]).Distinct())).ToListAsync())
            {
                var newId = Guid.NewGuid().ToString();
                // The old id is recorded before _id is replaced with the new one.
                guidValues[template["_id"].AsString] = newId;
                template["_id"] = newId;
                await templates.InsertOneAsync(template);
            }
            // Without a copy there were no entries and so no templates, and the empty map is
            // returned.
            if (copy == null) return guidValues;
            // Each entry is pointed at its template's new id. An entry whose template was not
            // found keeps its old id.
            templateContexts.ForEach(x => x["ItemId"] = guidValues.GetValueOrDefault(x["ItemId"].AsString, x["ItemId"].AsString));
            // The copy is written back whole, carrying the updated entries.
            await instances.ReplaceOneAsync(Builders<BsonDocument>.Filter.Eq("_id", copy["_id"]), copy);
            return guidValues;
        }

        /// <summary>
        /// Copies the activity log of the workflow instance to the new instance, with the copied
        /// template ids in place of the old ones.
        /// </summary>
        public async Task<SkipWorkFlowResponse> CopyWorkFlowLog(SkipWorkFlowCommand command, SkipWorkFlowResponse skipWorkFlowResponse, Dictionary<string, string> guidValues)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<BsonDocument>(WorkflowInstanceActivityLogs);
            // The logs are read under the original instance id, and a copy is made for each one.
            foreach (var log in await collection.Find(Builders<BsonDocument>.Filter.Eq("WorkflowInstanceId", command.WorkFlowInstanceId)).ToListAsync())
            {
                // The log is turned into JSON text, and every occurrence of each old template id
                // is replaced with its new id wherever it appears. For example, with the map {t1:
                // t9}, any field containing t1 ends up containing t9.
                var json = guidValues.Aggregate(log.ToJson(), (text, pair) => text.Replace(pair.Key, pair.Value));
                var copy = BsonDocument.Parse(json);
                // Each log copy gets a new id and is attached to the new instance.
                copy["_id"] = Guid.NewGuid().ToString();
                copy["WorkflowInstanceId"] = skipWorkFlowResponse.WorkFlowInstanceId;
                await collection.InsertOneAsync(copy);
            }
            return skipWorkFlowResponse;
        }

        #endregion

        #region Shared entities

        /// <summary>
        /// Collection names are formed as the entity name plus "s"; null is returned when the id is
        /// not found.
        /// </summary>
        public Task<BsonDocument> GetEntityById(string entityName, string entityId)
        {
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<BsonDocument>(entityName + "s")
                .Find(Builders<BsonDocument>.Filter.Eq("_id", entityId)).FirstOrDefaultAsync();
        }

        /// <summary>
        /// The filter is applied to the collection named as the entity name plus "s", following the
        /// same rule as GetEntityById.
        /// </summary>
        public Task<List<BsonDocument>> GetDocuments(string entityName, FilterDefinition<BsonDocument> filter)
        {
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<BsonDocument>(entityName + "s")
                .Find(filter).ToListAsync();
        }

        /// <summary>
        /// All write models go to the server in one bulk call, and the driver's result is returned
        /// to the caller.
        /// </summary>
        public Task<BulkWriteResult<BsonDocument>> BulkWriteDocuments(string entityName, List<WriteModel<BsonDocument>> writeModels)
        {
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<BsonDocument>(entityName + "s")
                .BulkWriteAsync(writeModels);
        }

        /// <summary>
        /// The timeline entries of the entity that record a share ("Shared Organizations" in their
        /// description).
        /// </summary>
        public Task<List<ArcTimeline>> GetSharedTimelines(string entityName, string timelineEntityName, string entityId)
        {
            // The description match is a case-sensitive substring search, so a different letter
            // case is not found.
            return _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<ArcTimeline>(timelineEntityName + "s")
                .Find(Builders<ArcTimeline>.Filter.Eq(x => x.EntityId, entityId)
                & Builders<ArcTimeline>.Filter.Regex(x => x.EventDescription, new BsonRegularExpression("Shared Organizations"))).ToListAsync();
        }

        #endregion
    }
}
