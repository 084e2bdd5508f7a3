/*
 * Builds a report of whom an entity has been shared with, split into organization shares and user
 * shares. After validation it loads the entity document and reads its share arrays: role entries
 * containing an organization id become that organization's read and write roles, and the user ids
 * become per-user read or write roles. The timelines loaded into a field during HandleAsync are
 * then searched by both helpers, to find who made each share and, for users, which organization
 * they were shared through. Because the helpers read that field, they only work after HandleAsync
 * has loaded it for the current entity.
 */
using System.Reflection;
using Microsoft.Extensions.Logging;
using MongoDB.Bson.Serialization;
using MongoDB.Bson;
using Newtonsoft.Json;
using Dalsalix.Arc.Entities.ArcShareService;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Request;
using Dalsalix.Blocks.Business.Signature.Services.Const;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Extensions;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Entities.Series.Two.Collections.ArcShareService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Genesis.Framework.RowLevelSecurity;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Request;

public class GetShareDetailsCommandHandler : ICommandHandler<GetShareDetailsCommand, GetShareDetailsResponse>
{
    private readonly IRequestRepository _repo;
    private readonly ILogger<GetShareDetailsCommandHandler> _logger;
    private readonly ISecurityContextProvider _securityContextProvider;
    private readonly GetShareDetailsCommandValidator _validator;
    /// <summary>
    /// Holds per-call state: it is null until HandleAsync loads it, and it is overwritten on every
    /// call.
    /// </summary>
    private List<ArcTimeline> sharedTimelines;

    public GetShareDetailsCommandHandler(IRequestRepository repo, ILogger<GetShareDetailsCommandHandler> logger, ISecurityContextProvider securityContextProvider, GetShareDetailsCommandValidator validator)
    {
        _repo = repo;
        _logger = logger;
        _securityContextProvider = securityContextProvider;
        _validator = validator;
    }

    /// <summary>
    /// Field names read from the raw entity document.
    /// </summary>
    private readonly string sharedOrganizationIdsPropertyName = "SharedOrganizationIds";
    private readonly string rolesAllowedToReadPropertyName = "RolesAllowedToRead";
    private readonly string idsAllowedToReadPropertyName = "IdsAllowedToRead";
    private readonly string rolesAllowedToUpdatePropertyName = "RolesAllowedToUpdate";
    private readonly string idsAllowedToUpdatePropertyName = "IdsAllowedToUpdate";
    private readonly string createdByPropertyName = "CreatedBy";
    private readonly string proposedUserIdPropertyName = "ProposedUserId";

    public async Task<GetShareDetailsResponse> HandleAsync(GetShareDetailsCommand command)
    {
        _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} - For Command - {JsonConvert.SerializeObject(command)}");

        var validationResult = _validator.Validate(command);

        if (!validationResult.IsValid)
            return new GetShareDetailsResponse {  Errors = validationResult };

        _securityContextProvider.GetSecurityContext();

        var entity = await _repo.GetEntityById(command.EntityName, command.EntityId);
        if (entity == null)
        {
            _logger.LogInformation("No entity found of type " + command.EntityName + " with Id : " + command.EntityId);
            return new GetShareDetailsResponse
            {
                ExternalError = "No entity found of type " + command.EntityName + " with Id : " + command.EntityId
            };
        }

        // A missing field defaults to an empty BSON array. The value is turned into JSON and then
        // into a List<string>, and an empty list ends the request with an ExternalError.
        var sharedOrganizationIds = BsonSerializer.Deserialize<List<string>>(entity.GetValue(sharedOrganizationIdsPropertyName, new BsonArray()).ToJson());
        if (sharedOrganizationIds == null || !sharedOrganizationIds.Any())
        {
            _logger.LogInformation($"Entity of type {command.EntityName} with Id : {command.EntityId} has not been shared with anyone yet!");
            return new GetShareDetailsResponse
            {
                ExternalError = $"Entity of type {command.EntityName} with Id : {command.EntityId} has not been shared with anyone yet!"
            };
        }

        var totalSharedOrganizations = sharedOrganizationIds.Select(x => x).ToList();

        var response = new GetShareDetailsResponse();

        // The timelines must be loaded before any call to GetSharedUser or GetUserShareInfo,
        // because both helpers iterate over this field.
        sharedTimelines = await _repo.GetSharedTimelines(command.EntityName, command.TimelineEntityName, command.EntityId);

        var rolesAllowedToRead = BsonSerializer.Deserialize<List<string>>(entity.GetValue(rolesAllowedToReadPropertyName, new BsonArray()).ToJson());
        var rolesAllowedToUpdate = BsonSerializer.Deserialize<List<string>>(entity.GetValue(rolesAllowedToUpdatePropertyName, new BsonArray()).ToJson());
        var idsAllowedToRead = BsonSerializer.Deserialize<List<string>>(entity.GetValue(idsAllowedToReadPropertyName, new BsonArray()).ToJson());
        var idsAllowedToUpdate = BsonSerializer.Deserialize<List<string>>(entity.GetValue(idsAllowedToUpdatePropertyName, new BsonArray()).ToJson());
        // CreatedBy has no default, so the lookup throws if the field is missing or is not a
        // string.
        var createdBy = entity.GetValue(createdByPropertyName).AsString;
        var proposedUserId = string.Empty;
        // ProposedUserId is optional: any failure reading it is swallowed and leaves the value
        // empty.
        try
        {
            proposedUserId = entity.GetValue(proposedUserIdPropertyName).AsString;
        }
        catch
        { }

        foreach (var organizationId in totalSharedOrganizations)
        {
            // Role entries are matched to an organization by substring containment. For example,
            // entry "reader_org42" with organization "org42" matches, and its role name becomes
            // "reader", the text before the first underscore.
            var readRoles = rolesAllowedToRead.Where(x => x.Contains(organizationId)).Select(x => x).ToList();
            var writeRoles = rolesAllowedToUpdate.Where(x => x.Contains(organizationId)).Select(x => x).ToList();

            // Organizations listed as shared but having no matching read or write role are left
            // out of the response.
            if(readRoles.Any() || writeRoles.Any())
            {
                var organizationShareInfo = new OrganizationShareInfo();
                organizationShareInfo.OrganizationId = organizationId;
                var org = await _repo.GetOrganization(organizationId);
                organizationShareInfo.OrganizationName = org.Name;

                foreach (var readRole in readRoles)
                {
                    organizationShareInfo.ReadRoles.Add(new Role { Name = readRole.Split("_")[0], SharedUser = await GetSharedUser(organizationId, readRole.Split("_")[0], null) });
                }
                foreach (var writeRole in writeRoles)
                {
                    organizationShareInfo.WriteRoles.Add(new Role { Name = writeRole.Split("_")[0], SharedUser = await GetSharedUser(organizationId, writeRole.Split("_")[0], null) });
                }

                response.OrganizationsShareInfo.Add(organizationShareInfo);
            }
        }

        // Read ids come first. The creator and the proposed user are excluded, ids with no person
        // record are skipped, and every other id becomes a user entry with a "read" role.
        if (idsAllowedToRead.Any())
        {
            foreach (var id in idsAllowedToRead)
            {
                if (id != createdBy && id != proposedUserId)
                {
                    var userInfo = await GetUserShareInfo(id);
                    if (userInfo == null)
                    {
                        _logger.LogInformation("User Info with userId - " + id + " is null so ignoring details.");
                        continue;
                    }
                    userInfo.Roles.Add(new Role { Name = "read", SharedUser = await GetSharedUser(null, null, id) });
                    response.UsersShareInfo.Add(userInfo);
                }
            }
        }

        // This pass must run after the read pass: an id already added there gets "write" appended
        // to its existing entry instead of a second entry. Ids not seen before are built the same
        // way as in the read pass.
        if (idsAllowedToUpdate.Any())
        {
            foreach (var id in idsAllowedToUpdate)
            {
                if (id != createdBy && id != proposedUserId)
                {
                    var role = new Role { Name = "write", SharedUser = await GetSharedUser(null, null, id) };

                    var doc = response.UsersShareInfo.FirstOrDefault(x => x.UserId.Equals(id));
                    if (doc != null)
                    {
                        doc.Roles.Add(role);
                        continue;
                    }

                    var userInfo = await GetUserShareInfo(id);
                    if (userInfo == null)
                    {
                        _logger.LogInformation("User Info with userId - " + id + " is null so ignoring details.");
                        continue;
                    }
                    userInfo.Roles.Add(role);
                    response.UsersShareInfo.Add(userInfo);
                }
            }
        }

        return response;
    }

    /// <summary>
    /// Scans the timelines in order and returns the creator of the first one whose
    /// shared-organization entries match. An entry matches either on a non-blank role with an equal
    /// organization id and that role in its Roles, or on a non-blank id present in its UserIds.
    /// Callers pass only one of the two: for example, (null, null, "u1") can match only on UserIds.
    /// When nothing matches, an empty SharedUser is returned.
    /// </summary>
    private async Task<SharedUser> GetSharedUser(string organizationId, string role, string id)
    {
        var sharedUser = new SharedUser();
        foreach (var timeline in sharedTimelines)
        {
            // EventDescription is parsed as a JSON object, and its "Shared Organizations" value is
            // serialized again so it can be read as a typed list of share details.
            var organizationShareDetails = JsonConvert.DeserializeObject<List<OrganizationShareDetails>>(
                JsonConvert.SerializeObject(JsonConvert
                .DeserializeObject<Dictionary<string, object>>(timeline.EventDescription)
                .GetValueOrDefault("Shared Organizations")));

            foreach (var orgDetail in organizationShareDetails)
            {
                if ((!string.IsNullOrWhiteSpace(role) && orgDetail.OrganizationId == organizationId && orgDetail.Roles != null && orgDetail.Roles.Contains(role)) || (!string.IsNullOrWhiteSpace(id) && orgDetail.UserIds != null && orgDetail.UserIds.Contains(id)))
                {
                    var person = await _repo.GetPersonByUserId(timeline.CreatedBy);
                    sharedUser.SharedUserId = timeline.CreatedBy;
                    sharedUser.SharedUserName = person.FirstName + " " + person.LastName;
                    return sharedUser;
                }
            }
        }
        return sharedUser;
    }

    /// <summary>
    /// Returns null when no person exists for the user id; otherwise it returns the person's full
    /// name plus the organization the user was shared through.
    /// </summary>
    private async Task<UserShareInfo> GetUserShareInfo(string userId)
    {
        var person = await _repo.GetPersonByUserId(userId);
        if (person == null)
        {
            _logger.LogInformation("No Person found with userId : " + userId + ".");
            return null;
        }

        var organizationId = string.Empty;

        // Every timeline is scanned with no early exit, so when several entries list the user, the
        // organization comes from the last matching entry in timeline order.
        foreach (var timeline in sharedTimelines)
        {
            var organizationShareDetails = JsonConvert.DeserializeObject<List<OrganizationShareDetails>>(
                JsonConvert.SerializeObject(JsonConvert
                .DeserializeObject<Dictionary<string, object>>(timeline.EventDescription)
                .GetValueOrDefault("Shared Organizations")));

            foreach (var orgDetail in organizationShareDetails)
            {
                if (orgDetail.UserIds != null && orgDetail.UserIds.Contains(userId))
                {
                    organizationId = orgDetail.OrganizationId;
                }
            }
        }

        // With no match the organization id stays empty, and a null organization leaves
        // OrganizationName null.
        var org = await _repo.GetOrganization(organizationId);

        return new UserShareInfo
        {
            UserId = userId,
            UserName = person.FirstName + " " + person.LastName,
            OrganizationId = organizationId,
            OrganizationName = org?.Name
        };
    }
}
