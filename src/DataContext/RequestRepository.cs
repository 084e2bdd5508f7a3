/*
 * Runs MongoDB queries against the current tenant's collections to page through users, leads and
 * persons tied to an organization, and to check whether users hold a role in one. Each collection
 * is named after its entity type plus "s", taken from the tenant data context provider field. Each
 * method builds a driver filter from its inputs, then runs Find with skip and limit. GetLeads also
 * reads the caller's identity from the security context provider field.
 */
using MongoDB.Driver;
using DalsalixBlocks.Genesis.Framework.Repositories;
using System.Text.RegularExpressions;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Enums;
using System.Linq;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using Blocks.Business.Signature.Services.Command.Signature;
using Blocks.Business.Signature.Services.DataContext;
using Dalsalix.Blocks.Business.Signature.Services.Query;
using Blocks.Business.Signature.Services.Query.Signature;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;

namespace Dalsalix.Blocks.Business.Signature.Services.DataContext
{
    public partial class RequestRepository: IRequestRepository
    {

        /// <summary>
        /// Reads collection T and projects each match into U. It returns one page plus the total
        /// count of all matches.
        /// </summary>
        public async Task<(IEnumerable<U>, long)> GetUsersForSuperByOrgIdCommand<T,U>(GetUsersForSuperByOrgIdCommand command)
        {
            var mongoCollection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<T>($"{typeof(T).Name}s");

            // A user matches when it holds either organization-scoped role: for OrganizationId
            // "42" the roles are "admin_42" or "user_42".
            var usersFilter = Builders<T>.Filter.In("Roles", new[] { $"admin_{command.OrganizationId}", $"user_{command.OrganizationId}" });

            if (command.SearchFilters!=null)
            {
                if (!string.IsNullOrWhiteSpace(command.SearchFilters.DisplayName))
                {
                    // Escaping makes the search text match literally as a case-insensitive
                    // substring, so "a.b" does not match "axb".
                    usersFilter &= Builders<T>.Filter.Regex("AdditionalInfo.DisplayName", new Regex(Regex.Escape(command.SearchFilters.DisplayName), RegexOptions.IgnoreCase));
                }
                if (!string.IsNullOrWhiteSpace(command.SearchFilters.Email))
                {
                    // Email is matched only by exact equality, unlike the display name substring
                    // search above.
                    usersFilter &= Builders<T>.Filter.Eq("Email", command.SearchFilters.Email);
                }
            }
            

            // Any SortOrder other than "DESC" in any letter case sorts ascending on the field
            // named by OrderBy.
            var sort = command.SortOrder.ToUpper() == "DESC" ? Builders<T>.Sort.Descending(command.OrderBy) : Builders<T>.Sort.Ascending(command.OrderBy);

            var projection =Builders<T>.Projection.As<U>();

            // The server applies sort, then skip, then limit, whatever the order of the fluent
            // calls. PageNumber is zero-based: PageLimit 10 and PageNumber 2 skip 20 documents.
            var data = await mongoCollection.Find(usersFilter)
                .Limit(command.PageLimit)
                .Skip(command.PageLimit * command.PageNumber)
                .Sort(sort)
                .Project<U>(projection)
                .ToListAsync();

            // Counting reuses the same filter with no paging, so the count covers every page.
            var count = await mongoCollection.CountDocumentsAsync(usersFilter);

            return (data, count);
        }

        public async Task<(List<GetLeadResponse>, long)> GetLeads(GetLeadsCommand command)
        {
            // The security context supplies the caller's organization, user id and roles used in
            // the filters below.
            var org = _securityContextProvider.GetSecurityContext();
            var mongoCollection = _blocksMongoDbDataContextProvider.GetTenantDataContext()?.GetCollection<ArcLead>($"{nameof(ArcLead)}s");
            // With no tenant data context, the result is an empty list and a count of 0.
            if (mongoCollection == null)
                return (new List<GetLeadResponse>(), 0);

            var assetFilter = Builders<ArcLead>.Filter.Eq(x => x.OrganizationId, org.OrganizationId);

            // A lead in the caller's organization is readable when the caller's user id is listed
            // or any of the caller's roles is listed.
            assetFilter &= (Builders<ArcLead>.Filter.Where(x => x.IdsAllowedToRead.Contains(org.UserId)) | Builders<ArcLead>.Filter.ElemMatch(x => x.RolesAllowedToRead, y => org.Roles.Contains(y)));

            if (command.AllowSharedData)
            {
                // This branch is OR-ed with the whole filter above. Leads shared with the caller's
                // organization therefore match without the OrganizationId check, but still need
                // the same read permission.
                assetFilter |= Builders<ArcLead>.Filter.Where(x => x.SharedOrganizationIds.Contains(org.OrganizationId)) & (Builders<ArcLead>.Filter.Where(x => x.IdsAllowedToRead.Contains(org.UserId)) | Builders<ArcLead>.Filter.ElemMatch(x => x.RolesAllowedToRead, y => org.Roles.Contains(y)));
            }

            // The returned filter replaces assetFilter before counting, so the count and the page
            // both use it.
            assetFilter = FilterBySearchKeyWithCustomFilter(assetFilter, command.SearchKey, command.CustomFilter);

            var totalRecord = mongoCollection.CountDocuments(assetFilter);
            // Sorting is on MirrorFirstName of the projected type. Skip is BatchSize times a
            // zero-based PageNumber.
            var record = await mongoCollection.Find(assetFilter).Skip((int)command.BatchSize * command.PageNumber).Limit(command.BatchSize).Project<GetLeadResponse>(Builders<ArcLead>.Projection.As<GetLeadResponse>()).SortBy(x => x.MirrorFirstName).ToListAsync();

            return (record, totalRecord);

        }


        public async Task<List<Person>> GetUserByOrganizationId(string organizationId, string? role, string searchKey, bool searchByName, int skip, int limit)
        {
            var mongoCollection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<Person>($"{typeof(Person).Name}s");

            // A person belongs to the organization when any OrganizationList entry carries its id.
            var usersFilter = Builders<Person>.Filter.ElemMatch(x => x.OrganizationList, y => y.OrganizationId == organizationId);
            if (!string.IsNullOrWhiteSpace(role))
            {
                // A role of "admin" for organization "42" becomes "admin_42". A null or blank role
                // skips role filtering.
                usersFilter &= Builders<Person>.Filter.Where(x => x.Roles != null && x.Roles.Contains($"{role}_{organizationId}"));
            }
            if (searchByName)
            {
                // The whole OR group is built first and then AND-ed, so a substring match in any
                // one of the three names qualifies.
                usersFilter &= Builders<Person>.Filter.Where(x => x.DisplayName != null && x.DisplayName.Contains(searchKey)) |
                               Builders<Person>.Filter.Where(x => x.FirstName != null && x.FirstName.Contains(searchKey)) |
                               Builders<Person>.Filter.Where(x => x.LastName != null && x.LastName.Contains(searchKey));
            }
            else
            {

                usersFilter &= Builders<Person>.Filter.Where(x => x.Email.Contains(searchKey));
            }

            // No sort is applied, so which documents fall in a given skip and limit window is not
            // fixed.
            var data = await mongoCollection.Find(usersFilter)
                .Skip(skip)
                .Limit(limit)
                .ToListAsync();

            return data;
        }


        #region Helper Methods

        /// <summary>
        /// Returns true when at least one of the given user ids holds "admin_" or "user_" for the
        /// organization. An empty userIds list matches nothing and returns false.
        /// </summary>
        public async Task<bool> CheckUserCanAccessOrganization(string organizationId, List<string> userIds)
        {
            var mongoCollection = _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User>($"{typeof(DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User).Name}s");

            var userFilter = Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User>.Filter.In(x => x.ItemId, userIds) &
                             Builders<DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security.User>.Filter.Where(x =>
                                 x.Roles.Contains($"admin_{organizationId}") || x.Roles.Contains($"user_{organizationId}"));

            var unAuthorizedUsers = await mongoCollection.FindAsync(userFilter);
            return unAuthorizedUsers.Any();
        }

        #endregion


    }
}
