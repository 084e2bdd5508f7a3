using MongoDB.Driver;
using Dalsalix.Arc.Entities.ArcCampaign;
using Dalsalix.Arc.Entities.ArcLead;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.MailService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Torvera;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.DataContext;

/// <summary>
/// The members of IExternalRepository and IExternalIssueRepository that no other piece of
/// ArcBusinessRepository holds (GetAllCountryInfo, GetTorveraCustomer and UpsertTorveraItems are
/// in the other pieces).
/// </summary>
public partial class ArcBusinessRepository : IExternalRepository, IExternalIssueRepository
{
    public Task<TorveraUnsubscribedDeletedLead> GetTorveraUnsubscribedDeletedLeadById(string leadId) =>
        TenantCollection<TorveraUnsubscribedDeletedLead>().Find(x => x.ItemId == leadId).FirstOrDefaultAsync();

    public async Task<CommandResponse> UpsertTorveraLead(TorveraLead torveraLead)
    {
        await TenantCollection<TorveraLead>().ReplaceOneAsync(x => x.ItemId == torveraLead.ItemId, torveraLead, new ReplaceOptions { IsUpsert = true });
        return new CommandResponse();
    }

    public async Task<bool> DeleteTorveraUnsubscribedDeletedLead(string leadId) =>
        (await TenantCollection<TorveraUnsubscribedDeletedLead>().DeleteOneAsync(x => x.ItemId == leadId)).DeletedCount > 0;

    public async Task<bool> UpdateTorveraUnsubscribedDeletedLead(TorveraUnsubscribedDeletedLead lead)
    {
        await TenantCollection<TorveraUnsubscribedDeletedLead>().ReplaceOneAsync(x => x.ItemId == lead.ItemId, lead, new ReplaceOptions { IsUpsert = true });
        return true;
    }

    public async Task<bool> UpsertTorveraOrder(TorveraOrder torveraOrder)
    {
        await TenantCollection<TorveraOrder>().ReplaceOneAsync(x => x.ItemId == torveraOrder.ItemId, torveraOrder, new ReplaceOptions { IsUpsert = true });
        return true;
    }

    public async Task<bool> InsertArcCampaignExternalRequest(ArcCampaignExternalRequest payload)
    {
        await TenantCollection<ArcCampaignExternalRequest>().InsertOneAsync(payload);
        return true;
    }

    public Task<ArcCampaignExternalRequest> GetArcCampaignExternalRequest(string itemId) =>
        TenantCollection<ArcCampaignExternalRequest>().Find(x => x.ItemId == itemId).FirstOrDefaultAsync();

    public async Task<bool> InsertEmailTemplates(List<EmailTemplate> payload)
    {
        await TenantCollection<EmailTemplate>().InsertManyAsync(payload);
        return true;
    }

    /// <summary>
    /// Sets the campaign sender address of the organization and returns the stored configuration;
    /// a configuration is created when the organization has none.
    /// </summary>
    public Task<ArcCampaignConfig> UpdateCampaignConfigFromEmailByOrganization(string organizationId, string email) =>
        TenantCollection<ArcCampaignConfig>().FindOneAndUpdateAsync(Builders<ArcCampaignConfig>.Filter.Eq(x => x.OrganizationId, organizationId),
            Builders<ArcCampaignConfig>.Update.Set("FromEmail", email).SetOnInsert(x => x.ItemId, Guid.NewGuid().ToString()),
            new FindOneAndUpdateOptions<ArcCampaignConfig> { IsUpsert = true, ReturnDocument = ReturnDocument.After });

    public Task<TorveraLead> GetTorveraLeadByEmail(string email) =>
        TenantCollection<TorveraLead>().Find(x => x.Emails.Any(e => e.Email == email)).FirstOrDefaultAsync();

    public List<TorveraOrder> GetTorveraOrdersByLeadId(string leadId) =>
        TenantCollection<TorveraOrder>().Find(x => x.CustomerId == leadId).ToList();

    public async Task UpdateTorveraOrders(List<TorveraOrder> orders)
    {
        foreach (var order in orders)
        {
            await TenantCollection<TorveraOrder>().ReplaceOneAsync(x => x.ItemId == order.ItemId, order);
        }
    }

    public List<TorveraItem> GetTorveraItemsByLeadId(string leadId) =>
        TenantCollection<TorveraItem>().Find(x => x.CustomerId == leadId).ToList();

    public List<TorveraLead> GetTorveraLeadsWithEventOrderIds(List<string> orderIds) =>
        TenantCollection<TorveraLead>().Find(Builders<TorveraLead>.Filter.ElemMatch(x => x.Events, e => orderIds.Contains(e.OrderId))).ToList();

    public async Task UpdateTorveraLeads(List<TorveraLead> leads)
    {
        foreach (var lead in leads)
        {
            await TenantCollection<TorveraLead>().ReplaceOneAsync(x => x.ItemId == lead.ItemId, lead);
        }
    }
}
