/*
 * Paged request for a super-admin listing of one organization's users. Unlike
 * GetDeactivateUsersCommand, it defaults OrderBy to "CreateDate" and SortOrder to "DESC", so
 * unsorted requests list by CreateDate descending. IsActive defaults to false, and Users has no
 * initializer, so it may be null.
 */
using Dalsalix.Blocks.Business.Signature.Services.DTO;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.UAM
{
    public class GetUsersForSuperByOrgIdCommand
    {
        public int PageLimit { get; set; } = 10;

        public string OrderBy { get; set; } = "CreateDate";
        public int PageNumber { get; set; }

        public string SortOrder { get; set; } = "DESC";

        public bool IsActive { get; set; }

        public DeactivedUserSearchFilters SearchFilters { get; set; }
        public string OrganizationId { get; set; }
    }

    public class GetUsersForSuperByOrgIdResponse
    {
        public string[] ErrorMessages { get; set; }
        public long TotalCount { get; set; }
        public IEnumerable<ArcUserForSuperAdmin> Users { get; set; }
    }
}
