/*
 * Requests one page of an entity's data by filter and property name; the response returns untyped
 * rows and a total count.
 */
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System.Collections.Generic;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class RunCampaignAggregateCallCommand
    {
        public string Entity { get; set; }
        public string Filter { get; set; }
        public string PropertyName { get; set; }
        public int PageSize { get; set; }
        public int PageNumber { get; set; }
    }

    public class RunCampaignAggregateCallResponse
    {
        /// <summary>
        /// Not initialized, so it is null until set.
        /// </summary>
        public List<object> Data { get; set; }
        public int TotalCount { get; set; }
    }
}
