/*
 * Searches users of an organization by key, optionally by name and role, one page at a time.
 */
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System.Collections.Generic;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class GetUsersBySearchKeyCommand
    {
        public string SearchKey { get; set; }
        public bool SearchByName { get; set; }
        public string OrganizationId { get; set; }
        public string Role { get; set; }
        public int PageNumber { get; set; }
    }

    public class GetUsersBySearchKeyCommandResponse : CommandResponse
    {
        /// <summary>
        /// Starts empty, so no matches yields an empty list rather than null.
        /// </summary>
        public List<UserMatched> UsersMatched { get; set; } = new List<UserMatched>();
    }
}
