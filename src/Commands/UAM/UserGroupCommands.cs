/*
 * Request and response shapes for user groups: create, delete, detail with paged members, and
 * listing. Every response here derives from CommandResponse, so each carries Errors alongside its
 * data. Paging uses BatchSize, default 100, and PageNumber, default 0. Most list properties start
 * empty; Emails, SharedToRoles and SharedToUsers have no initializer and may be null.
 */
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using static Dalsalix.Blocks.Business.Signature.Services.Utilities.UAMConstants;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.UAM
{
    public class CreateUserGroupCommand
    {
        public string Name { get; set; }
        /// <summary>
        /// Granting and revoking lists both start empty rather than null, so a request can carry
        /// either one alone.
        /// </summary>
        public List<string> ShareAcessToUsers { get; set; } = new List<string>();
        public List<string> RevokeAccessFromUsers { get; set; } = new List<string>();
        public bool IsCheckClicked { get; set; }
        public List<string> Emails { get; set; }
        public string CustomFilter { get; set; }
        public string SearchKey { get; set; }
        public SearchBy SearchBy { get; set; }
    }

    public class CreateUserGroupResponse : CommandResponse
    {
        public string ItemId { get; set; }
    }

    public class DeleteUserGroupCommand
    {
        public string ItemId { get; set; }
    }

    public class GetUserGroupDetailsCommand
    {
        public string ItemId { get; set; }
        public int BatchSize { get; set; } = 100;
        public int PageNumber { get; set; }
        public string? SearchKey { get; set; }
        public SearchBy SearchBy { get; set; }
        /// <summary>
        /// Defaults to the text "{}", whereas CreateUserGroupCommand leaves CustomFilter null.
        /// </summary>
        public string CustomFilter { get; set; } = "{}";
    }

    public class GetUserGroupDetailsResponse : CommandResponse
    {
        public string ItemId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// TotalCount is set independently of Users, so it need not equal the number of items in
        /// Users.
        /// </summary>
        public long TotalCount { get; set; }
        public List<UserResponse> Users { get; set; } = new List<UserResponse>();
        public List<string> SharedToRoles { get; set; }
        public IEnumerable<SharedToUserResponse> SharedToUsers { get; set; }
    }

    /// <summary>
    /// Positional record: the parameters become init-only properties named userId and Email, with
    /// that casing.
    /// </summary>
    public record SharedToUserResponse(string userId, string Email);

    public class GetUserGroupsCommand
    {
        public int BatchSize { get; set; } = 100;
        public int PageNumber { get; set; }
    }

    public class GetUserGroupsResponse : CommandResponse
    {
        public List<UserGroup> Groups { get; set; } = new List<UserGroup>();

        public long TotalCount { get; set; }
    }
}
