/*
 * Grants or revokes read and update access on a set of stored documents for organizations, roles
 * and users, by editing string arrays kept on each document and writing the documents back with
 * bulk replace operations. Execute picks the path from the command's UnShareEntity flag. Sharing
 * first records the organization ids on the documents, then for each organization share detail
 * re-reads the documents and merges role identifiers (role name, underscore, organization id) and
 * user ids into the read arrays, and into the update arrays when edit permission is allowed.
 * Unsharing removes identifiers the same way, updates organization ids last and keeps an
 * organization id while an admin role or a user of that organization still has access. Both paths
 * end by firing an integration event named after the entity.
 */
using System.Linq.Expressions;
using Microsoft.Extensions.Logging;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using Dalsalix.Arc.Entities.ArcShareService;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;

namespace Dalsalix.Blocks.Business.Signature.Services.DomainServices;

public class ShareEntityService
{
    private readonly ILogger<ShareEntityService> _logger;
    private readonly IRequestRepository _requestRepository;
    private readonly IntegrationService _integrationService;
    /// <summary>
    /// Names of the document fields that hold the access lists; each is read and written as an
    /// array of strings.
    /// </summary>
    private readonly string sharedOrganizationIds = "SharedOrganizationIds";
    private readonly string rolesAllowedToRead = "RolesAllowedToRead";
    private readonly string idsAllowedToRead = "IdsAllowedToRead";
    private readonly string rolesAllowedToUpdate = "RolesAllowedToUpdate";
    private readonly string idsAllowedToUpdate = "IdsAllowedToUpdate";
    public ShareEntityService(ILogger<ShareEntityService> logger, IRequestRepository requestRepository, IntegrationService integrationService)
    {
        _logger = logger;
        _requestRepository = requestRepository;
        _integrationService = integrationService;
    }

    /// <summary>
    /// Returns false when no document matches the command's item ids, otherwise true.
    /// </summary>
    public async Task<bool> Execute(EntityShareCommand command)
    {
        return command.UnShareEntity ? await UnShareEntity(command) : await ShareEntity(command);
    }

#pragma warning disable S2589
    public async Task<bool> ShareEntity(EntityShareCommand command)
    {
        // Matches every document whose _id is in ItemIds; ItemIds and EntityName must be set, as
        // they are dereferenced without a null check.
        var filter = Builders<BsonDocument>.Filter.In("_id", command.ItemIds!.Select(id => id));

        var documents = await _requestRepository.GetDocuments(command.EntityName!, filter);

        if (documents is null || !documents.Any()) return false;

        // Organization ids are written in a separate bulk write before any role or user changes.
        await UpdateShareOrganizationIdsList(command, documents);

        BulkWriteResult<BsonDocument> writeResult;


        foreach (var organizationShareDetail in command.OrganizationShareDetails!)
        {
            // Re-reading for each detail means every pass starts from what the previous pass
            // wrote, so grants from earlier details are merged, not overwritten by a stale copy.
            documents = await _requestRepository.GetDocuments(command.EntityName!, filter);

            if (documents is null || !documents.Any()) continue;

            var bulkWriteOperations = new List<WriteModel<BsonDocument>>();

            foreach (var document in documents)
            {
                if (organizationShareDetail.Roles != null && organizationShareDetail.Roles.Any())
                {
                    foreach (var roleName in organizationShareDetail.Roles)
                    {
                        // Blank role names are skipped so no identifier with an empty role part is
                        // added.
                        if(string.IsNullOrWhiteSpace(roleName))
                            continue;

                        // For example, role "manager" in organization "org1" gives the identifier
                        // "manager_org1".
                        var roleIdentifiers = new List<string>() { roleName + "_" + organizationShareDetail.OrganizationId };

                        // A missing field falls back to an empty array, so the list deserializes
                        // as empty instead of failing.
                        var alreadySharedRoles = BsonSerializer.Deserialize<List<string>>(document.GetValue(rolesAllowedToRead, new BsonArray()).ToJson());

                        // Union keeps the existing order, appends new entries and drops
                        // duplicates: ["a_o1"] with ["manager_o1"] gives ["a_o1","manager_o1"],
                        // and sharing the same role twice leaves the list unchanged.
                        var updatedSharedRoles = UpdateListForShare(alreadySharedRoles!, roleIdentifiers);

                        document.Set(rolesAllowedToRead, new BsonArray().AddRange(updatedSharedRoles.Select(x => x)));

                        // Read access is always granted; update access is added only when the
                        // detail allows editing.
                        if (organizationShareDetail.AllowEditPermission)
                        {
                            var alreadyAllowedRolesToUpdate = BsonSerializer.Deserialize<List<string>>(document.GetValue(rolesAllowedToUpdate, new BsonArray()).ToJson());

                            var updatedAllowedRolesToUpdate = UpdateListForShare(alreadyAllowedRolesToUpdate!, roleIdentifiers);

                            document.Set(rolesAllowedToUpdate, new BsonArray().AddRange(updatedAllowedRolesToUpdate.Select(x => x)));
                        }
                    }

                }

                if (organizationShareDetail.UserIds != null && organizationShareDetail.UserIds.Any())
                {
                    var userIdentifiers = new List<string>();

                    // User ids are stored as given, without the organization suffix used for
                    // roles.
                    userIdentifiers.AddRange(organizationShareDetail.UserIds.Select(x => x));

                    var alreadySharedUsers = BsonSerializer.Deserialize<List<string>>(document.GetValue(idsAllowedToRead, new BsonArray()).ToJson());

                    var updatedSharedUsers = UpdateListForShare(alreadySharedUsers!, userIdentifiers);

                    document.Set(idsAllowedToRead, new BsonArray().AddRange(updatedSharedUsers.Select(x => x)));

                    if (organizationShareDetail.AllowEditPermission)
                    {
                        var alreadyAllowedUsersToUpdate = BsonSerializer.Deserialize<List<string>>(document.GetValue(idsAllowedToUpdate, new BsonArray()).ToJson());

                        var updatedAllowedUsersToUpdate = UpdateListForShare(alreadyAllowedUsersToUpdate!, userIdentifiers);

                        document.Set(idsAllowedToUpdate, new BsonArray().AddRange(updatedAllowedUsersToUpdate.Select(x => x)));

                    }

                }

                // The _id is read back as a string and used in the replace filter below.
                var uniqueIdentity = BsonSerializer.Deserialize<string>(document.GetValue("_id").ToJson());

                var filterBuilder = Builders<BsonDocument>.Filter;

                // The whole stored document is replaced by the edited in-memory copy; with upsert
                // set, a document deleted since the read is inserted again.
                var replaceOneModel = new ReplaceOneModel<BsonDocument>(filterBuilder.Eq(x => x["_id"], uniqueIdentity), document) { IsUpsert = true };

                bulkWriteOperations.Add(replaceOneModel);
            }

            // One bulk write per organization share detail; the logged ModifiedCount counts only
            // documents whose content actually changed.
            writeResult = await _requestRepository.BulkWriteDocuments(command.EntityName!, bulkWriteOperations);

            _logger.LogInformation($"Total documents of Entity : {command.EntityName} updated : {writeResult.ModifiedCount}");
        }

        // The event name is empty for entity names other than the two mapped in
        // GetEntityShareEventName.
        _integrationService.FireIntegrationEvent(command, GetEntityShareEventName(command.EntityName!, command.UnShareEntity));

        return true;
    }

    /// <summary>
    /// Mirrors ShareEntity, except that organization ids are updated after the access arrays, so
    /// the organization check sees the arrays with identifiers already removed.
    /// </summary>
    public async Task<bool> UnShareEntity(EntityShareCommand command)
    {
        var filter = Builders<BsonDocument>.Filter.In("_id", command.ItemIds!.Select(id => id));

        var documents = await _requestRepository.GetDocuments(command.EntityName!, filter);

        if (documents is null || !documents.Any()) return false;

        foreach (var organizationShareDetail in command.OrganizationShareDetails!)
        {
            documents = await _requestRepository.GetDocuments(command.EntityName!, filter);

            if (documents is null || !documents.Any()) continue;

            var bulkWriteOperations = new List<WriteModel<BsonDocument>>();

            foreach (var document in documents)
            {

                if (organizationShareDetail.Roles != null && organizationShareDetail.Roles.Any())
                {
                    foreach (var roleName in organizationShareDetail.Roles)
                    {
                        if(string.IsNullOrWhiteSpace(roleName))
                            continue;

                        var roleIdentifiers = new List<string>() { roleName + "_" + organizationShareDetail.OrganizationId };

                        // Update rights are always removed; read rights go only when
                        // AllowEditPermission is false, so a detail with it set to true leaves the
                        // role or user with read-only access.
                        var alreadyAllowedRolesToUpdate = BsonSerializer.Deserialize<List<string>>(document.GetValue(rolesAllowedToUpdate, new BsonArray()).ToJson());

                        var updatedAllowedRolesToUpdate = UpdateListForUnShare(alreadyAllowedRolesToUpdate!, roleIdentifiers);

                        document.Set(rolesAllowedToUpdate, new BsonArray().AddRange(updatedAllowedRolesToUpdate.Select(x => x)));

                        if (!organizationShareDetail.AllowEditPermission)
                        {
                            var alreadySharedRoles = BsonSerializer.Deserialize<List<string>>(document.GetValue(rolesAllowedToRead, new BsonArray()).ToJson());

                            var updatedSharedRoles = UpdateListForUnShare(alreadySharedRoles!, roleIdentifiers);

                            document.Set(rolesAllowedToRead, new BsonArray().AddRange(updatedSharedRoles.Select(x => x)));
                        }
                    }
                }

                if (organizationShareDetail.UserIds != null && organizationShareDetail.UserIds.Any())
                {
                    var userIdentifiers = new List<string>();

                    userIdentifiers.AddRange(organizationShareDetail.UserIds.Select(x => x));

                    // Example: ids to update ["u1","u2"] with userIdentifiers ["u1"] becomes
                    // ["u2"]; ids to read keep "u1" if edit permission is true.
                    var alreadyAllowedUsersToUpdate = BsonSerializer.Deserialize<List<string>>(document.GetValue(idsAllowedToUpdate, new BsonArray()).ToJson());

                    var updatedAllowedUsersToUpdate = UpdateListForUnShare(alreadyAllowedUsersToUpdate!, userIdentifiers);

                    document.Set(idsAllowedToUpdate, new BsonArray().AddRange(updatedAllowedUsersToUpdate.Select(x => x)));

                    if (!organizationShareDetail.AllowEditPermission)
                    {
                        var alreadySharedUsers = BsonSerializer.Deserialize<List<string>>(document.GetValue(idsAllowedToRead, new BsonArray()).ToJson());

                        var updatedSharedUsers = UpdateListForUnShare(alreadySharedUsers!, userIdentifiers);

                        document.Set(idsAllowedToRead, new BsonArray().AddRange(updatedSharedUsers.Select(x => x)));
                    }

                }

                var uniqueIdentity = BsonSerializer.Deserialize<string>(document.GetValue("_id").ToJson());

                var filterBuilder = Builders<BsonDocument>.Filter;

                var replaceOneModel = new ReplaceOneModel<BsonDocument>(filterBuilder.Eq(x => x["_id"], uniqueIdentity), document) { IsUpsert = true };

                bulkWriteOperations.Add(replaceOneModel);
            }

            var bulkWriteResult = await _requestRepository.BulkWriteDocuments(command.EntityName!, bulkWriteOperations);

            _logger.LogInformation($"Total documents of Entity : {command.EntityName} updated : {bulkWriteResult.ModifiedCount}");


        }

        // Here documents holds the copies from the last pass, already carrying the reduced arrays,
        // which UpdateSharedOrganizationListForUnShare inspects.
        await UpdateShareOrganizationIdsList(command, documents!);

        _integrationService.FireIntegrationEvent(command, GetEntityShareEventName(command.EntityName!, command.UnShareEntity));

        return true;
    }

    /// <summary>
    /// Builds the organization id list once from the details, then merges or removes it on each
    /// document's SharedOrganizationIds array and writes every document in one bulk replace.
    /// </summary>
    private async Task<BulkWriteResult<BsonDocument>> UpdateShareOrganizationIdsList(EntityShareCommand command, List<BsonDocument> documents)
    {
        // Null details and blank organization ids are dropped; OrganizationShareDetails itself
        // must not be null.
        var organizationIds = command.OrganizationShareDetails!.Where(x => x is not null && !string.IsNullOrWhiteSpace(x.OrganizationId)).Select(x => x.OrganizationId!).ToList();

        var bulkWriteOperations = new List<WriteModel<BsonDocument>>();

        foreach (var document in documents)
        {
            var alreadySharedOrganizationIds = BsonSerializer.Deserialize<List<string>>(document.GetValue(sharedOrganizationIds, new BsonArray()).ToJson());

            // Removal needs the document and a repository query, so only the unshare branch is
            // awaited.
            var updatedSharedOrganizationIds = command.UnShareEntity ? await UpdateSharedOrganizationListForUnShare(alreadySharedOrganizationIds!, organizationIds, document) : UpdateListForShare(alreadySharedOrganizationIds!, organizationIds);

            document.Set(sharedOrganizationIds, new BsonArray().AddRange(updatedSharedOrganizationIds.Select(x => x)));

            var uniqueIdentity = BsonSerializer.Deserialize<string>(document.GetValue("_id").ToJson());

            var filterBuilder = Builders<BsonDocument>.Filter;

            var replaceOneModel = new ReplaceOneModel<BsonDocument>(filterBuilder.Eq(x => x["_id"], uniqueIdentity), document) { IsUpsert = true };

            bulkWriteOperations.Add(replaceOneModel);
        }

        var bulkWriteResult = await _requestRepository.BulkWriteDocuments(command.EntityName!, bulkWriteOperations);

        return bulkWriteResult;
    }

    /// <summary>
    /// When the existing list is null, the new list object itself is returned rather than a copy.
    /// </summary>
    private List<string> UpdateListForShare(List<string> existingList, List<string> newList)
    {
        return existingList is not null ? existingList.Union(newList).ToList() : newList;
    }

    /// <summary>
    /// Except also collapses duplicates in the remaining entries; a null existing list yields an
    /// empty one.
    /// </summary>
    private List<string> UpdateListForUnShare(List<string> existingList, List<string> newList)
    {
        return existingList is not null ? existingList.Except(newList).ToList() : new List<string>();
    }

    /// <summary>
    /// Removes each organization id from existingList in place unless the organization still has
    /// access. For example, with existing ["o1","o2"], ids to remove ["o1"] and "admin_o1" in
    /// RolesAllowedToRead, "o1" is kept and the list stays unchanged.
    /// </summary>
    private async Task<List<string>> UpdateSharedOrganizationListForUnShare(List<string> existingList, List<string> newList, BsonDocument document)
    {
        if (existingList is null)
            return new List<string>();

        foreach (var organizationId in newList)
        {
            // Both role arrays are read fresh from the document for each organization id.
            var rolesAllowedToReadIdentifiers = BsonSerializer.Deserialize<List<string>>(document.GetValue(rolesAllowedToRead, new BsonArray()).ToJson());

            var rolesAllowedToUpdateIdentifiers = BsonSerializer.Deserialize<List<string>>(document.GetValue(rolesAllowedToUpdate, new BsonArray()).ToJson());

            if (rolesAllowedToReadIdentifiers.Contains("admin_" + organizationId) || rolesAllowedToReadIdentifiers.Contains("admin_" + organizationId) || rolesAllowedToUpdateIdentifiers.Contains("admin_" + organizationId) || rolesAllowedToUpdateIdentifiers.Contains("admin_" + organizationId))
                continue;

            var idsAllowedToReadList = BsonSerializer.Deserialize<List<string>>(document.GetValue(idsAllowedToRead, new BsonArray()).ToJson());

            var idsAllowedToUpdateList = BsonSerializer.Deserialize<List<string>>(document.GetValue(idsAllowedToUpdate, new BsonArray()).ToJson());

            // Users with either read or update rights count as still shared.
            var alreadySharedUserIds = idsAllowedToReadList.Union(idsAllowedToUpdateList).ToList();

            // One repository query per organization id; any remaining user of that organization
            // keeps the id on the list.
            var alreadySharedUsersExistsWithSharedOrganizationId = await _requestRepository.UsersExistWithOrganizationId(alreadySharedUserIds, organizationId);

            if (alreadySharedUsersExistsWithSharedOrganizationId)
                continue;

            existingList.Remove(organizationId);
        }

        return existingList ?? new List<string>();
    }

    /// <summary>
    /// Maps the entity name and direction to an event name; any unmapped entity name returns an
    /// empty string.
    /// </summary>
    public string GetEntityShareEventName(string entityName, bool unShareEntity)
    {
        return entityName switch
        {
            "ArcLead" => unShareEntity ? ShareEntityEventNames.UnShareLead : ShareEntityEventNames.ShareLead,
            "ArcBuyingCenter" => unShareEntity ? ShareEntityEventNames.UnShareBuyingCenter : ShareEntityEventNames.ShareBuyingCenter,
            _ => string.Empty,
        };
    }

    
#pragma warning restore
#pragma warning restore S2589
}
