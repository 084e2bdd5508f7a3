/*
 * Defines the asynchronous data access for users, persons, role maps, deactivated users,
 * organizations, features, client secrets, leads, workflow copies and generic entities. Most
 * members take string ids and return a Task of an entity or a bool. Paged queries return a tuple
 * of items and a long count. The generic entity members work directly on MongoDB BsonDocument with
 * the driver's filter, write model and bulk result types, addressed by entity name.
 */
using Arc.Licensing.Management.Contracts;
using MongoDB.Bson;
using MongoDB.Driver;
using Dalsalix.Arc.Entities.ArcETL;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Torvera;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Genesis.Framework.PDS.Entity;

namespace Dalsalix.Blocks.Business.Signature.Services.Repositories
{
    /// <summary>
    /// Users, persons, role maps, leads, client secrets and shared entities of the tenant, as the
    /// handlers and services read and write them.
    /// </summary>
    public interface IRequestRepository
    {
        /// <summary>
        /// Neither T nor U can be inferred from the command argument, so callers must name both
        /// type arguments. The result pairs the items of U with a long count.
        /// </summary>
        Task<(IEnumerable<U>, long)> GetArcUsersForSuperByOrgId<T, U>(GetUsersForSuperByOrgIdCommand command);
        /// <summary>
        /// Returns the leads together with a long total count as a tuple.
        /// </summary>
        Task<(List<GetLeadResponse>, long)> GetLeads(GetLeadsCommand command);

        // Users, persons and role maps
        Task<string> CheckIfTheUserExist(string email);
        /// <summary>
        /// Checks by user id, whereas CheckIfTheUserExist works from an email and returns a string.
        /// </summary>
        Task<bool> CheckIfThePersonExistByUserId(string userId);
        Task<bool> CheckOrganizationSpecificRoleExist(string userId, string organizationId);
        /// <summary>
        /// Takes a person id, not a user id, together with the organization id.
        /// </summary>
        Task<bool> CheckIsUserActive(string personId, string organizationId);
        /// <summary>
        /// Resolves a person id from a login link id.
        /// </summary>
        Task<string> GetPersonIdFromLogInLinks(string linkId);
        Task<Person> GetPersonByUserId(string userId);
        Task<Person> GetPersonByEmailOrganizationId(string organizationId, string email);
        Task<List<Person>> GetPersonsByEmail(string email);
        /// <summary>
        /// Pages with skip and limit, and also takes a searchByName flag, an organization id and a
        /// role.
        /// </summary>
        Task<List<Person>> GetPersonsBySearchKey(string searchKey, bool searchByName, string organizationId, int skip, int limit, string role);
        Task<User> GetUser(string userId);
        Task<User> GetUserByPersonCreatedByAndEmail(string createdBy, string email);
        Task<string> GetRoleOfAUser(string userId);
        /// <summary>
        /// Roles are read as a list of strings; the two UpdateUserRoles overloads below take either
        /// a user id with a role list or a whole User.
        /// </summary>
        Task<List<string>> GetUserRoles(string userId);
        Task<bool> UpdateUserRoles(string userId, List<string> roles);
        Task<bool> UpdateUserRoles(User user);
        Task<bool> UpdateUser(User user);
        /// <summary>
        /// Its command type is written fully qualified from the DalsalixBlocks.Uam.Commands
        /// namespace, and the Task carries no result.
        /// </summary>
        Task UpdateUserSelf(DalsalixBlocks.Uam.Commands.UpdateUserCommand command);
        Task<bool> UpdatePerson(Person person);
        /// <summary>
        /// Person counterpart of UpdateUserRoles, with the same user id and role list.
        /// </summary>
        Task<bool> UpdatePersonRoles(string userId, List<string> roles);
        Task<bool> UpdatePersonOrganizationList(Person person);
        Task<bool> UpdatePersonOrganizationListWithRoles(Person person);
        /// <summary>
        /// Works from an email, not a user id, plus the organization id and a single role.
        /// </summary>
        Task<bool> PutOrganizationInPerson(string email, string organizationId, string role);
        /// <summary>
        /// Roles come as an array here but as a List in InsertTagsUserRoleMap.
        /// </summary>
        Task<bool> PutOrganizationTagsInUserRoleMap(string userId, string organizationId, string[] roles);
        /// <summary>
        /// GenerateUserRoleMapForUserForFirstTimeNewOrganizarion and the next member share the same
        /// user and organization parameters.
        /// </summary>
        Task<bool> GenerateUserRoleMapForUserForFirstTimeNewOrganizarion(string userId, string organizationId);
        Task<bool> GenerateUserRoleMapForUserForANewOrganizarion(string userId, string organizationId);
        Task<bool> InsertTagsUserRoleMap(string userId, string organizationId, List<string> roles);
        Task<bool> DeleteTagsUserRoleMap(string userId, string organizationId);
        Task<List<UserRoleMap>> GetUserRoleMapDetails(string userId);
        /// <summary>
        /// Batch insert, update and delete each take a list of UserRoleMap.
        /// </summary>
        Task<bool> InsertRoleMapDetails(List<UserRoleMap> userRoleMaps);
        Task<bool> UpdateRoleMapDetails(List<UserRoleMap> userRoleMaps);
        Task<bool> DeleteRoleMapDetails(List<UserRoleMap> userRoleMaps);
        /// <summary>
        /// The connection is read and written by user id.
        /// </summary>
        Task<Connection> GetConnectionByUserId(string userId);
        Task<bool> UpdatePersonConnection(string userId, Connection connection);
        Task<bool> InsertPerson(List<Person> persons);
        /// <summary>
        /// Takes the same list of Person as InsertPerson.
        /// </summary>
        Task<bool> InsertInPersonBackup(List<Person> persons);
        Task<bool> DeletePersons(List<string> personIds);
        /// <summary>
        /// Takes a GenerateUserRoleMapCommand and returns no result.
        /// </summary>
        Task InserDratatia(GenerateUserRoleMapCommand command);
        /// <summary>
        /// Takes only a flag, with no user id.
        /// </summary>
        Task<bool> EnableDisableUser2Fa(bool enable);
        Task<bool> DisableUserForDeletion(string userId);
        /// <summary>
        /// Deactivation and reactivation come in person and user pairs, each keyed by user id.
        /// </summary>
        Task<bool> DeactivatePersonAsync(string userId);
        Task<bool> DeactivateUserAsync(string userId);
        Task<bool> ReactivatePersonAsync(string userId);
        Task<bool> ReactivateUserAsync(string userId);
        /// <summary>
        /// Deactivated user records are stored, read and removed by item id.
        /// </summary>
        Task<bool> InsertArcDeactivatedUser(ArcDeactivatedUser deactivatedUser);
        Task<ArcDeactivatedUser> GetArcDeactivatedUser(string itemId);
        Task<List<ArcDeactivatedUser>> GetArcDeactivatedUsers(GetDeactivateUsersCommand command);
        /// <summary>
        /// Shares its command type with GetArcDeactivatedUsers, so a list and its count can use the
        /// same filter.
        /// </summary>
        Task<long> GetArcDeactivatedUsersCount(GetDeactivateUsersCommand command);
        Task<bool> RemoveArcDeactivatedUser(string itemId);
        /// <summary>
        /// Checks a whole list of user ids against one organization and returns a single bool.
        /// </summary>
        Task<bool> UsersExistWithOrganizationId(List<string> userIds, string organizationId);

        // Organizations, features and configuration
        Task<ArcCompany> GetOrganization(string organizationId);
        /// <summary>
        /// Returns only the name of the organization, not the ArcCompany.
        /// </summary>
        Task<string> GetNameOfOrganizationById(string id);
        Task<bool> UpdateArcCompanyLanguage(string organizationId, string language);
        /// <summary>
        /// The command is optional and defaults to null.
        /// </summary>
        Task<List<ArcFeature>> GetArcFeatures(ArcFeatureCommand command = null);
        /// <summary>
        /// GetLicensedArcFeatureLicensings and the configuration getters below take no arguments.
        /// </summary>
        Task<IEnumerable<ArcFeatureLicensing>> GetLicensedArcFeatureLicensings();
        Task<MicroservicesConfig> GetMicroservicesConfig();
        Task<bool> IsAccountDeletionEnabled();
        Task<ArcEtlConfiguration> GetEtlConfiguration();
        Task<List<CountryInfo>> GetAllCountryInfo();

        // Client secrets
        Task<ClientSecretResponse> GenerateClientSecret(string clientId, string clientSecret, string role, string[] tags);
        /// <summary>
        /// Takes a command and returns its own response type, unlike the generate and delete
        /// members.
        /// </summary>
        Task<ActiveDeactiveClientSecretResponse> ActiveDeactiveClientSecret(ActiveDeactiveClientSecretCommand command);
        /// <summary>
        /// Deletes by client id alone.
        /// </summary>
        Task<ClientSecretResponse> DeleteClientSecret(string clientId);

        // Leads
        Task<string> CheckIfTheLeadExistsWithEmail(string email, bool searchAllOrganizations);
        /// <summary>
        /// Email and phone variants of the lookup, each returning a string.
        /// </summary>
        Task<string> CheckIfTorveraLeadExistsWithEmail(string email);
        Task<string> CheckIfTorveraLeadExistsWithPhone(string phone);
        /// <summary>
        /// Separate email and phone lookups for unsubscribed or deleted leads.
        /// </summary>
        Task<string> CheckIfUnsubscribedDeletedTorveraLeadExistsWithEmail(string email);
        Task<string> CheckIfUnsubscribedDeletedTorveraLeadExistsWithPhone(string phone);
        Task<TorveraLead> GetTorveraCustomer(string itemId);
        Task<bool> UpsertTorveraCustomers(TorveraLead torveraLead);
        /// <summary>
        /// Each bulk lead operation takes an IList of lead ids.
        /// </summary>
        Task<bool> AddLabelToLeads(IList<string> leadIds, IList<string> tags);
        Task<bool> DeleteTheLeads(IList<string> leadIds);
        Task<bool> UndoDeletedLeads(IList<string> leadIds);
        /// <summary>
        /// Returns projected lead and timeline items with a long total count.
        /// </summary>
        Task<(IEnumerable<ArcLeadAndTimeLineProjected>, long)> RunCampaignFilterOnArcLeadAndTimeLine(RunCampaignFilterCommand command);
        /// <summary>
        /// Takes the filter as text, an entity name and a property name, and returns the values as
        /// object.
        /// </summary>
        Task<IEnumerable<object>> FindDisctinctPropertyValues(string filter, string entity, string propertyName);

        // Workflow copy
        Task<bool> CopyWorkFlowEntity(SkipWorkFlowCommand command, SkipWorkFlowResponse skipWorkFlowResponse);
        /// <summary>
        /// Its string-to-string map matches the guidValues parameter of CopyWorkFlowLog.
        /// </summary>
        Task<Dictionary<string, string>> CopyEmailTemplet(SkipWorkFlowCommand command, SkipWorkFlowResponse skipWorkFlowResponse);
        /// <summary>
        /// Takes the same command and response as the copy members above and returns a
        /// SkipWorkFlowResponse.
        /// </summary>
        Task<SkipWorkFlowResponse> CopyWorkFlowLog(SkipWorkFlowCommand command, SkipWorkFlowResponse skipWorkFlowResponse, Dictionary<string, string> guidValues);

        // Shared entities
        Task<BsonDocument> GetEntityById(string entityName, string entityId);
        /// <summary>
        /// Takes a MongoDB driver filter definition over BsonDocument for the named entity.
        /// </summary>
        Task<List<BsonDocument>> GetDocuments(string entityName, FilterDefinition<BsonDocument> filter);
        /// <summary>
        /// Applies all write models to the named entity in one bulk write and returns the driver's
        /// result.
        /// </summary>
        Task<BulkWriteResult<BsonDocument>> BulkWriteDocuments(string entityName, List<WriteModel<BsonDocument>> writeModels);
        /// <summary>
        /// Takes two entity names, one for the entity and one for its timeline, plus the entity id.
        /// </summary>
        Task<List<ArcTimeline>> GetSharedTimelines(string entityName, string timelineEntityName, string entityId);
    }
}
