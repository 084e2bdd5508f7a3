/*
 * Reads and writes the tenant's Torvera leads, orders and items, its unsubscribed or deleted
 * leads, campaign external requests, email templates and campaign configs in MongoDB. Every method
 * fetches the tenant data context anew and names its collection as the entity type name plus "s",
 * so TorveraLead lives in TorveraLeads. Single replacements keyed by ItemId upsert, while the bulk
 * update loops only overwrite documents that already exist. Lookups return null from
 * FirstOrDefaultAsync when nothing matches.
 */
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
    public Task<TorveraUnsubscribedDeletedLead> GetTorveraUnsubscribedDeletedLeadById(string leadId)
    {
        return _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<TorveraUnsubscribedDeletedLead>(nameof(TorveraUnsubscribedDeletedLead) + "s")
            .Find(x => x.ItemId == leadId).FirstOrDefaultAsync();
    }

    /// <summary>
    /// Replaces the lead with the same ItemId or inserts it when absent; the returned response
    /// carries no data and does not show whether a document was inserted or replaced.
    /// </summary>
    public async Task<CommandResponse> UpsertTorveraLead(TorveraLead torveraLead)
    {
        await _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<TorveraLead>(nameof(TorveraLead) + "s")
            .ReplaceOneAsync(x => x.ItemId == torveraLead.ItemId, torveraLead, new ReplaceOptions { IsUpsert = true });
        return new CommandResponse();
    }

    public async Task<bool> DeleteTorveraUnsubscribedDeletedLead(string leadId)
    {
        // True only when a document was removed; an unknown id yields false rather than an
        // exception.
        return (await _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<TorveraUnsubscribedDeletedLead>(nameof(TorveraUnsubscribedDeletedLead) + "s")
            .DeleteOneAsync(x => x.ItemId == leadId)).DeletedCount > 0;
    }

    public async Task<bool> UpdateTorveraUnsubscribedDeletedLead(TorveraUnsubscribedDeletedLead lead)
    {
        // Upserts by ItemId, so a lead not yet stored is inserted; the result is true whenever the
        // call returns without throwing.
        await _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<TorveraUnsubscribedDeletedLead>(nameof(TorveraUnsubscribedDeletedLead) + "s")
            .ReplaceOneAsync(x => x.ItemId == lead.ItemId, lead, new ReplaceOptions { IsUpsert = true });
        return true;
    }

    public async Task<bool> UpsertTorveraOrder(TorveraOrder torveraOrder)
    {
        // Same upsert pattern as the lead methods; true once the replace completes.
        await _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<TorveraOrder>(nameof(TorveraOrder) + "s")
            .ReplaceOneAsync(x => x.ItemId == torveraOrder.ItemId, torveraOrder, new ReplaceOptions { IsUpsert = true });
        return true;
    }

    public async Task<bool> InsertArcCampaignExternalRequest(ArcCampaignExternalRequest payload)
    {
        // A plain insert rather than an upsert; true once the insert completes.
        await _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<ArcCampaignExternalRequest>(nameof(ArcCampaignExternalRequest) + "s")
            .InsertOneAsync(payload);
        return true;
    }

    public Task<ArcCampaignExternalRequest> GetArcCampaignExternalRequest(string itemId)
    {
        return _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<ArcCampaignExternalRequest>(nameof(ArcCampaignExternalRequest) + "s")
            .Find(x => x.ItemId == itemId).FirstOrDefaultAsync();
    }

    public async Task<bool> InsertEmailTemplates(List<EmailTemplate> payload)
    {
        // Inserts all templates in one call; nothing here looks for existing templates with the
        // same name.
        await _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<EmailTemplate>(nameof(EmailTemplate) + "s")
            .InsertManyAsync(payload);
        return true;
    }

    /// <summary>
    /// Sets the campaign sender address of the organization and returns the stored configuration;
    /// a configuration is created when the organization has none.
    /// </summary>
    public Task<ArcCampaignConfig> UpdateCampaignConfigFromEmailByOrganization(string organizationId, string email)
    {
        // One atomic find-and-update keyed by OrganizationId. For an existing config only
        // FromEmail changes; on insert, MongoDB copies the OrganizationId equality from the filter
        // and SetOnInsert gives a new Guid ItemId. ReturnDocument.After makes the result the
        // config as it stands after the update.
        return _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<ArcCampaignConfig>(nameof(ArcCampaignConfig) + "s")
            .FindOneAndUpdateAsync(Builders<ArcCampaignConfig>.Filter.Eq(x => x.OrganizationId, organizationId),
            Builders<ArcCampaignConfig>.Update.Set("FromEmail", email).SetOnInsert(x => x.ItemId, Guid.NewGuid().ToString()),
            new FindOneAndUpdateOptions<ArcCampaignConfig> { IsUpsert = true, ReturnDocument = ReturnDocument.After });
    }

    public Task<TorveraLead> GetTorveraLeadByEmail(string email)
    {
        // Matches a lead when any entry of its Emails list equals the address exactly; if several
        // leads share it, the first found is returned.
        return _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<TorveraLead>(nameof(TorveraLead) + "s")
            .Find(x => x.Emails.Any(e => e.Email == email)).FirstOrDefaultAsync();
    }

    public List<TorveraOrder> GetTorveraOrdersByLeadId(string leadId)
    {
        // A synchronous query, unlike most methods here; it returns an empty list when the lead
        // has no orders.
        return _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<TorveraOrder>(nameof(TorveraOrder) + "s")
            .Find(x => x.CustomerId == leadId).ToList();
    }

    public async Task UpdateTorveraOrders(List<TorveraOrder> orders)
    {
        // Replaces each order in turn without upsert, so an order whose ItemId is not stored is
        // skipped silently; if one call throws, the orders before it stay replaced.
        foreach (var order in orders)
        {
            await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<TorveraOrder>(nameof(TorveraOrder) + "s")
                .ReplaceOneAsync(x => x.ItemId == order.ItemId, order);
        }
    }

    public List<TorveraItem> GetTorveraItemsByLeadId(string leadId)
    {
        return _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<TorveraItem>(nameof(TorveraItem) + "s")
            .Find(x => x.CustomerId == leadId).ToList();
    }

    public List<TorveraLead> GetTorveraLeadsWithEventOrderIds(List<string> orderIds)
    {
        // ElemMatch keeps a lead when at least one of its Events has an OrderId in the list; an
        // empty list matches no lead.
        return _blocksMongoDbDataContextProvider.GetTenantDataContext()
            .GetCollection<TorveraLead>(nameof(TorveraLead) + "s")
            .Find(Builders<TorveraLead>.Filter.ElemMatch(x => x.Events, e => orderIds.Contains(e.OrderId))).ToList();
    }

    public async Task UpdateTorveraLeads(List<TorveraLead> leads)
    {
        // Same sequential, non-upserting replacement as UpdateTorveraOrders.
        foreach (var lead in leads)
        {
            await _blocksMongoDbDataContextProvider.GetTenantDataContext()
                .GetCollection<TorveraLead>(nameof(TorveraLead) + "s")
                .ReplaceOneAsync(x => x.ItemId == lead.ItemId, lead);
        }
    }
}
