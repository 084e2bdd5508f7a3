/*
 * Requests one page of results for a filter string.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands
{
    public class RunCampaignFilterCommand
    {
        public string Filter { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
    }
}
