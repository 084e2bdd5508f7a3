/*
 * Stores and queries user groups and their members in tenant MongoDB collections, each named after
 * its entity type plus "s" (for example "UserGroups" and "Persons"). Membership is not kept on the
 * group document; a person belongs to a group when the group's id sits in that person's
 * EmbededInfo array, so adding, removing and listing members all go through the Persons
 * collection. Reads of groups and the choice of persons are scoped by the organization id, user id
 * and roles from the current security context. A recursive scan rejects client-supplied filter
 * JSON that holds server-side JavaScript before it is merged into a query. Salutations and single
 * users are read from their own collections.
 */
using Microsoft.Extensions.Logging;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using Newtonsoft.Json;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static System.Text.Json.JsonElement;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;

namespace Dalsalix.Blocks.Business.Signature.Services.DataContext
{
    public class UAMRepository : IUAMRepository
    {
        private readonly IBlocksMongoDbDataContextProvider _blocksMongoDbDataContextProvider;
        private readonly ILogger<RequestRepository> _logger;
        /// <summary>
        /// Supplies the caller's OrganizationId, UserId and Roles, which several methods use to
        /// scope their queries.
        /// </summary>
        private readonly ISecurityContextProvider _securityContextProvider;

        public UAMRepository(IBlocksMongoDbDataContextProvider blocksMongoDbDataContextProvider,
                            ILogger<RequestRepository> logger,
                            ISecurityContextProvider securityContextProvider)
        {
            _blocksMongoDbDataContextProvider = blocksMongoDbDataContextProvider;
            _logger = logger;
            _securityContextProvider = securityContextProvider;
        }

        #region Group
        /// <summary>
        /// Inserts only the group document; members are linked afterwards by
        /// AddUserGroupIdsToPersons with the new group's id.
        /// </summary>
        public async Task AddUserGroup(UserGroup userGroup)
        {
            await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                        .GetCollection<UserGroup>(nameof(UserGroup) + "s")
                        .InsertOneAsync(userGroup);
        }

        /// <summary>
        /// Every match starts from persons holding the role admin_{org} or user_{org} for the
        /// caller's organization. When IsCheckClicked is set, only the emails in the command are
        /// narrowed; otherwise the search key and custom filter narrow it, and with neither the
        /// whole organization is picked. Any exception is logged and reported as false.
        /// </summary>
        public async Task<bool> AddUserGroupIdsToPersons(CreateUserGroupCommand command, string userGroupId)
        {
            try
            {
                var securityContext = _securityContextProvider.GetSecurityContext();
                var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext()
                        .GetCollection<Person>(nameof(Person) + "s");
                var filter = Builders<Person>.Filter.Where(x => x.Roles.Contains($"admin_{securityContext.OrganizationId}"))
                    | Builders<Person>.Filter.Where(x => x.Roles.Contains($"user_{securityContext.OrganizationId}"));

                if (command.IsCheckClicked)
                {
                    filter &= Builders<Person>.Filter.Where(x => command.Emails.Contains(x.Email));
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(command.SearchKey))
                    {
                        // This writes the lowered key back into the command itself, so the caller
                        // sees the change; a key "Ann" becomes "ann" and then matches "Joanna".
                        command.SearchKey = command.SearchKey.ToLower();

                        // A SearchBy value outside these three cases adds no condition, so the
                        // search key is then ignored.
                        switch (command.SearchBy)
                        {
                            case UAMConstants.SearchBy.Name:
                                filter &= Builders<Person>.Filter.Where(x => x.FirstName.ToLower().Contains(command.SearchKey) 
                                                                            || x.LastName.ToLower().Contains(command.SearchKey) 
                                                                            || x.DisplayName.ToLower().Contains(command.SearchKey));
                                break;
                            case UAMConstants.SearchBy.Email:
                                filter &= Builders<Person>.Filter.Where(x => x.Email.ToLower().Contains(command.SearchKey));
                                break;
                            case UAMConstants.SearchBy.NameAndEmail:
                                filter &= Builders<Person>.Filter.Where(x => x.FirstName.ToLower().Contains(command.SearchKey) 
                                                                            || x.LastName.ToLower().Contains(command.SearchKey) 
                                                                            || x.DisplayName.ToLower().Contains(command.SearchKey) 
                                                                            || x.Email.ToLower().Contains(command.SearchKey));
                                break;
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(command.CustomFilter))
                    {
                        // Parsing throws on malformed JSON, which the catch below turns into a
                        // false result.
                        var customFilter = BsonDocument.Parse(command.CustomFilter);
                        if (ContainsServerSideScript(customFilter))
                        {
                            throw new ArgumentException("Custom filter contains unsupported operators.");
                        }
                        // The parsed document converts to a filter and is ANDed in, so it can only
                        // narrow the role-based match, never widen it.
                        filter &= customFilter;
                    }
                }                

                var updateDefinition = Builders<Person>.Update.AddToSet(x => x.EmbededInfo, userGroupId);

                // MongoDB refuses $addToSet on a field that is null rather than an array, so
                // matching persons with a null EmbededInfo get an empty array first; the count
                // skips that extra write when none exist.
                if (await collection.CountDocumentsAsync(filter & Builders<Person>.Filter.Eq(x => x.EmbededInfo, null)) > 0)
                {
                    //to convert null to empty array
                    await collection.UpdateManyAsync(filter & Builders<Person>.Filter.Eq(x => x.EmbededInfo, null),
                        Builders<Person>.Update.Set(x => x.EmbededInfo,Array.Empty<string>()));
                }

                // AddToSet leaves a person unchanged if the id is already present, so repeating
                // the call does not duplicate it.
                return (await collection.UpdateManyAsync(filter, updateDefinition)).IsAcknowledged;
            }
            catch (Exception ex)
            {
                _logger.LogError("Exception during creating user group -- Exception -- {Exception}", ex);
                return false;
            }
            
        }

        /// <summary>
        /// Removes only the group document; the id stays in persons' EmbededInfo until
        /// RemoveUserGroupIdsFromPersons pulls it.
        /// </summary>
        public async Task<DeleteResult> DeleteUserGroup(string itemId)
        {
            return await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                        .GetCollection<UserGroup>(nameof(UserGroup) + "s")
                        .DeleteOneAsync(Builders<UserGroup>.Filter.Eq(x => x.ItemId, itemId));
        }

        /// <summary>
        /// With emails null, the id is pulled from every person holding it; with a list, only from
        /// those emails, and an empty list matches no one. Errors are logged and return false.
        /// </summary>
        public async Task<bool> RemoveUserGroupIdsFromPersons(string userGroupId, List<string>? emails = null)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext()
                        .GetCollection<Person>(nameof(Person) + "s");
            var filter = Builders<Person>.Filter.AnyEq(x => x.EmbededInfo, userGroupId);

            if (emails != null)
            {
                filter &= Builders<Person>.Filter.Where(x => emails.Contains(x.Email));
            }

            var updateDefinition = Builders<Person>.Update.Pull(x => x.EmbededInfo, userGroupId);

            try
            {
                await collection.UpdateManyAsync(filter, updateDefinition);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("Exception during deleting user group -- Exception -- {Exception}", ex);
                return false;
            }
        }

        public async Task<UserGroup> GetUserGroup(string itemId)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext()
                            .GetCollection<UserGroup>(nameof(UserGroup) + "s");
            var filter = Builders<UserGroup>.Filter.Eq(x => x.ItemId, itemId);

            return (await collection.FindAsync(filter)).FirstOrDefault();
        }

        /// <summary>
        /// The match is (created by the caller, or caller's id in IdsAllowedToRead, or any caller
        /// role in RolesAllowedToRead) AND in the caller's organization. The list and the count run
        /// as two separate queries on the same filter, so the count equals the list length unless
        /// data changes between them.
        /// </summary>
        public async Task<(List<UserGroup>, long)> GetUserGroups()
        {
            var securityContext = _securityContextProvider.GetSecurityContext();
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext()
                            .GetCollection<UserGroup>(nameof(UserGroup) + "s");
            var filter = Builders<UserGroup>.Filter.Eq(x => x.CreatedBy, securityContext.UserId)
                | Builders<UserGroup>.Filter.Eq("IdsAllowedToRead", securityContext.UserId)
                | Builders<UserGroup>.Filter.AnyIn(x => x.RolesAllowedToRead, securityContext.Roles);
            filter &= Builders<UserGroup>.Filter.Eq(x => x.OrganizationId, securityContext.OrganizationId);

            return ((await collection.FindAsync(filter)).ToList(), await collection.CountDocumentsAsync(filter));
        }

        /// <summary>
        /// Upserts by ItemId: the stored group is fully replaced, or inserted when no document has
        /// that ItemId.
        /// </summary>
        public async Task<ReplaceOneResult> UpdateUserGroup(UserGroup group)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext()
                                .GetCollection<UserGroup>(nameof(UserGroup) + "s");
            var filter = Builders<UserGroup>.Filter.Eq(x => x.ItemId, group.ItemId);

            return await collection.ReplaceOneAsync(filter, group, new ReplaceOptions { IsUpsert = true });
        }

        /// <summary>
        /// Works in two steps: collect emails of persons whose EmbededInfo holds the group id, then
        /// page through Users with those emails. With no members the email list is empty and both
        /// the page and the count come back empty.
        /// </summary>
        public async Task<(List<UserResponse>, long)> GetUsersByGroupId(GetUserGroupDetailsCommand command)
        {
            var collectionOfUser = _blocksMongoDbDataContextProvider.GetTenantDataContext()
                                        .GetCollection<BsonDocument>(nameof(User) + "s");
            var collectionOfPerson = _blocksMongoDbDataContextProvider.GetTenantDataContext()
                                        .GetCollection<Person>(nameof(Person) + "s");
            var filterOfPerson = Builders<Person>.Filter.AnyEq(p => p.EmbededInfo, command.ItemId);
            var emails = (await collectionOfPerson.Find(filterOfPerson).ToListAsync()).Select(p => p.Email).ToList();
            var filterOfUser = Builders<BsonDocument>.Filter.AnyIn(nameof(User.Email), emails);
            // PageNumber is zero-based: page 2 with BatchSize 10 skips 20 and returns users 21 to
            // 30. The driver sends sort, skip and limit together, so sorting by DisplayName
            // applies before paging whatever the call order here.
            var cursor = collectionOfUser.Find(filterOfUser)
                                    .Skip(command.PageNumber * command.BatchSize)
                                    .Limit(command.BatchSize)
                                    .Sort(new BsonDocument("DisplayName", 1));
            // Users are read as raw documents and deserialized one by one; the response's email is
            // lowercased, but matching above used the stored email exactly.
            var users = cursor.ToEnumerable()
                        .Select(document => BsonSerializer.Deserialize<User>(document))
                        .Select(r => new UserResponse()
                        {
                            CreateDate = r.CreateDate,
                            CreatedBy = r.CreatedBy,
                            ItemId = r.ItemId,
                            Language = r.Language,
                            LastUpdateDate = r.LastUpdateDate,
                            LastUpdatedBy = r.LastUpdatedBy,
                            UserName = r.UserName,
                            Active = r.Active,
                            DisplayName = r.DisplayName,
                            Email = r.Email.ToLower(),
                            EmailVarified = r.EmailVarified,
                            PhoneNumber = r.PhoneNumber,
                            Platform = r.Platform,
                            ProfileImageUrl = r.ProfileImageUrl,
                            Roles = r.Roles,
                            TwoFactorEnabled = r.TwoFactorEnabled,
                            CountryCode = r.CountryCode,
                            LastLogInTime = r.LastLogInTime,
                            LogInCount = r.LogInCount,
                            Tags = r.Tags,
                            IsSystemBlocked = r.IsSystemBlocked,
                            FirstName = r.FirstName,
                            LastName = r.LastName
                        })
                        .ToList();

            // The total uses the unpaged filter, so it counts all member users, not just this
            // page.
            long totalCount = await collectionOfUser.CountDocumentsAsync(filterOfUser);

            return (users, totalCount);
        }

        #endregion

        #region Salutation
        /// <summary>
        /// Each PlatformDictionary named "Salutation" holds a JSON list in Value; the lists are
        /// merged, and Union drops entries equal under Salutation's own equality.
        /// </summary>
        public async Task<List<Salutation>> GetSalutations()
        {
            var salutations = new List<Salutation>();
            var platformDictionaries = (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                                        .GetCollection<PlatformDictionary>(nameof(PlatformDictionary) + "s")
                                        .FindAsync(x => x.Name == "Salutation")).ToList();

            foreach (var item in platformDictionaries) 
            {
                var salutationList = JsonConvert.DeserializeObject<List<Salutation>>(item.Value);
                salutations = salutations.Union(salutationList).ToList();
            }   
            
            return salutations;
        }

        /// <summary>
        /// Matches the email exactly and case-sensitively; returns null when no user has it.
        /// </summary>
        public async Task<User> GetUser(string email)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext()
                                .GetCollection<User>(nameof(User) + "s");
            var filter = Builders<User>.Filter.Eq(x => x.Email, email);

            return (await collection.FindAsync(filter)).FirstOrDefault();
        }

        #endregion

        /// <summary>
        /// Walks a parsed filter at any depth and returns true on a JavaScript value or on any
        /// element named $where, $function or $accumulator. For example, {"$or":[{"$where":"..."}]}
        /// goes array, then document, and is found at the inner key.
        /// </summary>
        private static bool ContainsServerSideScript(BsonValue value)
        {
            if (value is BsonJavaScript)
            {
                return true;
            }
            if (value is BsonDocument document)
            {
                return document.Elements.Any(e => e.Name == "$where" || e.Name == "$function" || e.Name == "$accumulator"
                                                  || ContainsServerSideScript(e.Value));
            }
            if (value is BsonArray array)
            {
                return array.Any(ContainsServerSideScript);
            }
            return false;
        }
    }
}
