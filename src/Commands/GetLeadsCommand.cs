/*
 * Pages through leads by search key and an optional custom filter, returning one page plus the
 * total count.
 */
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System.Collections.Generic;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class GetLeadsCommand
    {
        public string SearchKey { get; set; }
        public int PageNumber { get; set; }
        /// <summary>
        /// Defaults to 100 when the caller omits it.
        /// </summary>
        public int BatchSize { get; set; } = 100;
        public string CustomFilter { get; set; }
        public bool AllowSharedData { get; set; }
    }

    public class GetLeadsResponse : CommandResponse
    {
        public long TotalCount { get; set; }
        /// <summary>
        /// Starts empty, so a response with no matches holds an empty list.
        /// </summary>
        public List<GetLeadResponse> Leads { get; set; } = new List<GetLeadResponse>();
    }
}
