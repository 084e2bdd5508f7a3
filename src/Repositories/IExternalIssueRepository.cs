/*
 * Declares data access that mixes Task-based members with synchronous List-returning lookups for
 * Torvera leads, orders and items, plus one campaign-config update by organization and email.
 */
using Dalsalix.Arc.Entities.ArcCampaign;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Torvera;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.Repositories
{
    public interface IExternalIssueRepository
    {
        /// <summary>
        /// The explicit public modifier is allowed on interface members from C# 8 onward and does
        /// not change accessibility.
        /// </summary>
        public Task<ArcCampaignConfig> UpdateCampaignConfigFromEmailByOrganization(string organizationId, string email);
        Task<TorveraLead> GetTorveraLeadByEmail(string email);
        /// <summary>
        /// Synchronous, so a caller blocks until the list returns, unlike the Task-based update
        /// paired with it.
        /// </summary>
        List<TorveraOrder> GetTorveraOrdersByLeadId(string leadId);

        Task UpdateTorveraOrders(List<TorveraOrder> orders);

        List<TorveraItem> GetTorveraItemsByLeadId(string leadId);

        Task<bool> UpsertTorveraItems(List<TorveraItem> torveraItems);

        List<TorveraLead> GetTorveraLeadsWithEventOrderIds(List<string> orderIds);

        Task UpdateTorveraLeads(List<TorveraLead> leads);

    }
}
