/*
 * Declares one wide asynchronous data-access contract for leads, companies, persons, users, role
 * maps, organizations, features, marketplace subscriptions and campaign analytics, so a business
 * layer can depend on it and not on one concrete store. Every member returns a Task except the two
 * synchronous members marked below. UpdateArcLead and GetEntitiesByIds return MongoDB.Driver and
 * MongoDB.Bson types, so an implementation is tied to that driver. The interface holds no state
 * and declares no required order of calls; any sequencing between members is left to callers.
 */
using Dalsalix.Ecap.Campaign.Service.Entity;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Torvera;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;
using MongoDB.Driver;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;
using MongoDB.Bson;
using Dalsalix.Blocks.Business.Signature.Services.Commands.TenDays;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Token;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Token;

namespace Dalsalix.Blocks.Business.Signature.Services.Repositories
{
    public interface IArcBusinessRepository
    {
        /// <summary>
        /// The parameter type is written with its full namespace so that it resolves to the Arc
        /// LeadEventSummary even if another imported namespace declares a type with the same name.
        /// </summary>
        Task<bool> UpdateTheLeadStatus(string LeadId, DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.LeadEventSummary campaignLeadAnalytics);
        /// <summary>
        /// This and the next two members take the same campaign id with a different analytics
        /// payload, whole, by domain or by location, and report their outcome only as a bool.
        /// </summary>
        Task<bool> UpdateTheCampaignStatus(string campaignId, AnalyticsDetails analyticsDetails);
        Task<bool> UpdateTheCampaignStatusDomain(string campaignId, CampaignAnalyticsDomainWise campaignAnalyticsDomainWise);
        Task<bool> UpdateTheCampaignStatusLocation(string campaignId, CampaignAnalyticsLocationWise campaignAnalyticsLocationWise);
        Task<ArcLead> GetTheLead(string LeadId);
        Task<string> GetTheOrganizationId(string fromEmail);
        Task<string> GetLeadId(string lead, string organizationId);
        /// <summary>
        /// Returns a bare Task, so a caller learns of failure only through an exception from the
        /// awaited task.
        /// </summary>
        Task SaveLeadConversation(List<string> existingLeadsId, EmailReceivingCommand command);
        /// <summary>
        /// The opened time is passed as a string, not a DateTime, so its format is agreed between
        /// caller and implementation.
        /// </summary>
        Task<bool> SaveLeadCampaignOpenEventIfNotExists(string organizationId, string campaignId, string email, string openedTime);
        Task<string> GetTheOrganizationIdFromACampaign(string campaignId);
        Task<ArcConfiguration> GetArcConfigurationAsync();
        Task<Person> GetPersonByEmailAsync(string fromEmail);
        Task<string> GetTheOrganizationofAUser(string userId);
        Task<GetClientSecretResponse> GetClientSecret(GetClientSecretCommand command);
        Task<string> GetTheOrganizationofAUserFromClientCredential(string userId);
        /// <summary>
        /// InsertArcLead returns a CommandResponse while CreateArcLead returns a bare Task, so the
        /// two lead-creation paths report results differently.
        /// </summary>
        Task<CommandResponse> InsertArcLead(ArcLead arcLead);
        Task<bool> UpsertTorveraItems(List<TorveraItem> torveraItems);
        Task<IEnumerable<ArcLead>> GetLeads(string query);
        Task<ArcCompany> GetArcCompanyForLead(string companyId);
        Task<ArcCompany> GetArcCompanyWithName(string companyName, string organizationId);
        /// <summary>
        /// ReplaceOneResult is the MongoDB driver result; its MatchedCount and ModifiedCount can be
        /// read only when IsAcknowledged is true, and the driver throws otherwise.
        /// </summary>
        Task<ReplaceOneResult> UpdateArcLead(ArcLead arcLead);
        Task<List<CountryInfo>> GetAllCountryInfo();
        Task CreateArcComapny(ArcCompany arcCompany);
        Task CreateArcLead(ArcLead arcLead);
        /// <summary>
        /// MergeLeads takes the new primary lead as an object, while UndoMergeLeads takes only the
        /// primary lead's id; both carry the ids of the leads to delete alongside the list of
        /// leads.
        /// </summary>
        Task<bool> MergeLeads(ArcLead newPrimaryLead, IList<ArcLead> leads, List<string> leadsToDelete);
        Task<IEnumerable<TorveraLead>> GetTorveraLeads(string query);
        Task<TorveraLead> GetTorveraCustomer(string itemId);
        Task<IEnumerable<ArcLead>> GetDeletedArcLeads(List<string> leadIds);
        Task<bool> UndoMergeLeads(string primaryLeadId, IList<ArcLead> leads, List<string> leadsToDelete);
        Task<List<Person>> GetPersonByOrganization(string organizationId);
        Task<List<ArcLead>> GetLeadByOrganization(string organizationId);
        Task<string> CheckIfTheLeadExistsWithPhone(string phone);
        Task<string> CheckIfThePersonExist(string email);
        /// <summary>
        /// Every parameter but metaTags is a string, so arguments swapped by position still
        /// compile; named arguments keep the order clear.
        /// </summary>
        Task<string> AddLead(string salutation, string email, string phone, string firstName, string lastName, string itemId, string proposedUserId, string[] metaTags, string joinedFrom);
        Task<string> EditLead(string phone, string firstName, string lastName, string itemId);
        Task<string> GetNameOfOrganizationById(string id);
        Task<UserOrgAvailablityResponse> UserOrgAvailablityChecker(string userName, string organizationId);
        /// <summary>
        /// The command defaults to null, so callers may omit it; IFeatureRepository declares the
        /// same member with the same default.
        /// </summary>
        Task<List<ArcFeature>> GetArcFeatures(ArcFeatureCommand command = null);
        Task<SizePasswordResponse> SizePassword(SizePasswordCommand sizePasswordCommand);
        Task<SizeUserRoleResponse> SizeUserRole(SizeUserRoleCommand sizeUserCommand);
        /// <summary>
        /// The role-map members differ by signature: the Put and Push variants take an organization
        /// id, while the WithOutGuid variants take only the user id and roles.
        /// </summary>
        Task<bool> PutOrganizationInPerson(string email, string organizationId, string role);
        Task<bool> PutOrganizationTagsInUserRoleMap(string userId, string organizationId, string[] roles);
        Task<bool> PushOrganizationTagsInUserRoleMap(string userId, string organizationId, string[] roles);
        Task<bool> PutOrganizationTagsInUserRoleMapWithOutGuid(string userId, string[] roles);
        Task<bool> RemoveOrganizationTagsInUserRoleMapWithOutGuid(string userId, string[] roles);
        Task<List<string>> GetUserRolesOfCurrentOrganization(string userId);
        Task<List<string>> GetUserRolesOfOtherOrganization(string userId);
        Task<string> GetUserNameFromId(string userId);
        Task<bool> GenerateUserRoleMapForUserForFirstTimeNewOrganizarion(string userId, string organizationId);
        Task<bool> GenerateUserRoleMapForUserForANewOrganizarion(string userId, string organizationId);
        Task<List<string>> GetUserRoles(string userId);
        Task<bool> UpdateUserRoles(string userId, List<string> roles);
        Task<bool> CheckOrganizationSpecificRoleExist(string userId, string organizationId);
        Task<bool> CheckDuplicateLead(string itemId);
        Task<bool> CheckTorveraDuplicateLead(string itemId);
        Task<bool> UnSetSignatories(string personId);
        Task<bool> EditLeadRowLevelSecurity(ArcLead arcLead);
        Task<List<OrganizationList>> GetListofOrganizations(string userId);
        Task<bool> UpdatePersonRolesWithOutTokenHelp(string userId, string orgId, List<string> roles);
        Task<IEnumerable<ArcLead>> SearchLeadByOrganization(string organizationId, string serachKey);
        Task<Person> GetPerson(string personId);
        Task<User> GetUser(string userId);
        Task<bool> SetPerson(Person person);
        Task<bool> SetUser(User user);
        Task<bool> UpdateUser(User user);
        Task<bool> UpdatePersonByEmail(Person person);
        Task<List<Salutation>> GetSalutations();
        /// <summary>
        /// This member and the paged GetTorveraLeads below are synchronous, unlike the rest of the
        /// contract, so a caller blocks until they return.
        /// </summary>
        PlatformDictionary GetPlatformDictionary(string value);
        /// <summary>
        /// This overload differs from the Task-returning GetTorveraLeads(string query) only by its
        /// parameter types, so passing two ints selects this synchronous version.
        /// </summary>
        IEnumerable<TorveraLead> GetTorveraLeads(int skip, int limit);
        Task<bool> FileExistsAsync(string fileId);
        Task<bool> EntityShareWithOrganizationsAllowed(List<string> organizations);
        /// <summary>
        /// The config type is written with its full path, like the parameter type of
        /// UpdateTheLeadStatus.
        /// </summary>
        Task<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcTask.ArcTaskConfig> GetTaskConfigByListId(string listId);
        /// <summary>
        /// Returns untyped BsonDocument values picked by entity name, so callers must read fields
        /// by name and not through an entity class.
        /// </summary>
        Task<List<BsonDocument>> GetEntitiesByIds(List<string> itemIds, string entityName);
        Task<List<User>> GetUsersByIds(List<string> userIds);
        Task<List<Person>> GetPersonsByOrganizationIdAndRoles(string organizationId, List<string> roles);
        Task<bool> SaveRalnovoMarketplaceSubscription(RalnovoMarketplaceAction command);
        /// <summary>
        /// The subscription is looked up by four string keys; callers must pass them in this order,
        /// since all share one type.
        /// </summary>
        Task<RalnovoMarketplaceAction> GetRalnovoMarketplaceSubscription(string customerId, string subscriptionId, string planName, string planId);
        Task<bool> UpdateRalnovoMarketplaceSubscription(RalnovoMarketplaceAction command);
        Task<RalnovoMarketplaceInfo> GetRalnovoMarketplaceAction(RalnovoMarketplaceActionCommand command);
        Task<List<RalnovoMarketplaceAction>> GetRalnovoMarketplacesSubscriptionByOrgId(string orgId);
        Task<DeleteAccountResponse> CreateAccountDeletionRequest(DeleteAccountDto deleteAccountDto);
        /// <summary>
        /// The analytics value is passed as a single string and not as the typed analytics objects
        /// used by UpdateTheCampaignStatus.
        /// </summary>
        Task<bool> UpdateArcCampaignAnalytics(string campaignId, string analytics);

    }
}
