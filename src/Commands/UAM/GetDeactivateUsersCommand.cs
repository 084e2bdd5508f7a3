/*
 * Paged request for deactivated users, filtered by display name and email, and its response.
 * PageLimit defaults to 10, PageNumber to 0, and OrderBy and SortOrder to null. Users starts as an
 * empty list, so a response with no matches still enumerates.
 */
using Dalsalix.Blocks.Business.Signature.Services.DTO;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.UAM
{
    public class GetDeactivateUsersCommand
    {
        public int PageLimit { get; set; } = 10;
        public string OrderBy { get; set; }
        public int PageNumber { get; set; }
        public string SortOrder { get; set; }
        public DeactivedUserSearchFilters SearchFilters { get; set; }
    }

    public class DeactivedUserSearchFilters
    {
        public string DisplayName { get; set; }
        public string Email { get; set; }
    }

    public class GetDeactivateUsersResponse
    {
        public string[] ErrorMessages { get; set; }
        public long TotalCount { get; set; }
        public List<ArcDeactivatedUserList> Users { get; set; } = new List<ArcDeactivatedUserList>();
    }
}
