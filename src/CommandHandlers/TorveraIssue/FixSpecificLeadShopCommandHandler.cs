/*
 * For each entry in the command, finds the lead by email, sets its shop, and replaces its read,
 * update and write role lists with admin plus shop-scoped role names. It then gives the lead's
 * orders, and after them the lead's items, the same read roles. Entries with no matching lead are
 * skipped without logging, and the method returns true once all entries are processed.
 */
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.TorveraIssue
{
    /// <summary>
    /// Created on 31-01-2025.
    /// </summary>
    public class FixSpecificLeadShopCommandHandler : ICommandHandler<FixSpecificLeadShopCommand, bool>
    {
        private readonly ILogger<FixSpecificLeadShopCommandHandler> _logger;
        private readonly IExternalIssueRepository _externalIssueRepository;

        /// <summary>
        /// Initializes a new instance of the <see cref="FixSpecificLeadShopCommandHandler"/> class.
        /// </summary>
        public FixSpecificLeadShopCommandHandler(
            ILogger<FixSpecificLeadShopCommandHandler> logger,
            IExternalIssueRepository externalIssueRepository)
        {
            _logger = logger;
            _externalIssueRepository = externalIssueRepository;
        }

        public bool Handle(FixSpecificLeadShopCommand command)
        {
            throw new NotImplementedException();
        }

        public async Task<bool> HandleAsync(FixSpecificLeadShopCommand command)
        {
            foreach (var data in command.Data)
            {
                // Torvera Lead
                var lead = await _externalIssueRepository.GetTorveraLeadByEmail(data.Email);

                if (lead != null)
                {
                    lead.Shop = data.ShopName;

                    // With ShopId 42 the list is "admin", "countrymanager_42", "siteeditor_42".
                    // Read, update and write all receive the same three roles.
                    lead.RolesAllowedToRead = new[] { "admin", "countrymanager_" + data.ShopId, "siteeditor_" + data.ShopId };
                    lead.RolesAllowedToUpdate = new[] { "admin", "countrymanager_" + data.ShopId, "siteeditor_" + data.ShopId };
                    lead.RolesAllowedToWrite = new[] { "admin", "countrymanager_" + data.ShopId, "siteeditor_" + data.ShopId };
                    // The lead is saved before its orders are looked up, so its new shop and roles
                    // persist even when no orders or items are found.
                    await _externalIssueRepository.UpdateTorveraLeads(new() { lead });

                    // Torvera Order
                    var leadOrders = _externalIssueRepository.GetTorveraOrdersByLeadId(lead.ItemId);

                    if (leadOrders != null && leadOrders.Count > 0)
                    {
                        foreach (var leadOrder in leadOrders)
                        {
                            // Only the read roles of orders are replaced, and their update and
                            // write lists are left as they were.
                            leadOrder.RolesAllowedToRead = new[] { "admin", "countrymanager_" + data.ShopId, "siteeditor_" + data.ShopId };
                        }

                        await _externalIssueRepository.UpdateTorveraOrders(leadOrders);

                        // Items are fetched only when the lead has orders. A lead without orders
                        // never has its items changed and only produces the error log below.
                        var leadItems = _externalIssueRepository.GetTorveraItemsByLeadId(lead.ItemId);

                        if (leadItems != null && leadItems.Count > 0)
                        {
                            foreach (var leadItem in leadItems)
                            {
                                leadItem.RolesAllowedToRead = new[] { "admin", "countrymanager_" + data.ShopId, "siteeditor_" + data.ShopId };
                            }

                            await _externalIssueRepository.UpsertTorveraItems(leadItems);
                        }
                        else
                            _logger.LogError("Items is null for lead with email " + lead.Email);
                    }
                    else
                        _logger.LogError("Orders is null for lead with email " + lead.Email);
                }
            }
            
            // Returns true whatever happened for the individual entries.
            return true;
        }
    }
}
