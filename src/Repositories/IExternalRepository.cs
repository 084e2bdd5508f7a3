/*
 * Declares asynchronous access for Torvera leads, orders and items, unsubscribed or deleted leads,
 * country data, external campaign requests and email templates, for use by callers handling
 * outside data.
 */
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Torvera;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dalsalix.Arc.Entities.ArcLead;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.MailService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;

namespace Dalsalix.Blocks.Business.Signature.Services.Repositories
{
    public interface IExternalRepository
    {

        /// <summary>
        /// This member, DeleteTorveraUnsubscribedDeletedLead and
        /// UpdateTorveraUnsubscribedDeletedLead cover reading, removing and replacing one
        /// unsubscribed or deleted lead record, keyed by lead id or by the whole object.
        /// </summary>
        Task<TorveraUnsubscribedDeletedLead> GetTorveraUnsubscribedDeletedLeadById(string leadId);

        /// <summary>
        /// UpsertTorveraLead returns a CommandResponse while the order and item upserts return only
        /// a bool, so callers have to check each result in its own way.
        /// </summary>
        Task<CommandResponse> UpsertTorveraLead(TorveraLead torveraLead);
        
        Task<bool> DeleteTorveraUnsubscribedDeletedLead(string leadId);
        
        Task<bool> UpdateTorveraUnsubscribedDeletedLead(TorveraUnsubscribedDeletedLead lead);

        Task<List<CountryInfo>> GetAllCountryInfo();

        Task<TorveraLead> GetTorveraCustomer(string itemId);
        Task<bool> UpsertTorveraOrder(TorveraOrder torveraOrder);
        /// <summary>
        /// The same signature also appears on IArcBusinessRepository and IExternalIssueRepository.
        /// </summary>
        Task<bool> UpsertTorveraItems(List<TorveraItem> torveraItems);
        Task<bool> InsertArcCampaignExternalRequest(ArcCampaignExternalRequest payload);
        Task<ArcCampaignExternalRequest> GetArcCampaignExternalRequest(string itemId);
        /// <summary>
        /// Takes a list so that several templates are passed in one call, unlike the
        /// single-template InsertEmailTemplate on ICampaignRepository.
        /// </summary>
        Task<bool> InsertEmailTemplates(List<EmailTemplate> payload);
    }
}
