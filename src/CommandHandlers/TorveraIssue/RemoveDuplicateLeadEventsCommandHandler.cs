/*
 * Removes duplicate events from leads. EventIds holds a comma-separated list of order ids. Leads
 * with events for those ids are loaded, each lead's events are filtered to keep one per listed
 * order id, and all loaded leads are written back in a single update. Events whose order id is not
 * in the list are never removed.
 */
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Torvera;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.TorveraIssue
{
    /// <summary>
    /// Created on 23-01-2025.
    /// </summary>
    public class RemoveDuplicateLeadEventsCommandHandler : ICommandHandler<RemoveDuplicateLeadEventsCommand, bool>
    {
        private readonly ILogger<RemoveDuplicateLeadEventsCommandHandler> _logger;
        private readonly IExternalIssueRepository _externalIssueRepository;

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveDuplicateLeadEventsCommandHandler"/> class.
        /// </summary>
        public RemoveDuplicateLeadEventsCommandHandler(
            ILogger<RemoveDuplicateLeadEventsCommandHandler> logger,
            IExternalIssueRepository externalIssueRepository)
        {
            _logger = logger;
            _externalIssueRepository = externalIssueRepository;
        }

        public bool Handle(RemoveDuplicateLeadEventsCommand command)
        {
            throw new NotImplementedException();
        }

        public async Task<bool> HandleAsync(RemoveDuplicateLeadEventsCommand command)
        {
            _logger.LogInformation($"Running RemoveDuplicateLeadEventsCommandHandler for Command - {command}");

            // Splits the list on commas, for example "A,B" into "A" and "B".
            var orderIds = command.EventIds.Split(",").ToList();

            _logger.LogInformation($"Count of orderIds : {orderIds.Count}");

            var leads = _externalIssueRepository.GetTorveraLeadsWithEventOrderIds(orderIds);

            _logger.LogInformation($"Count of leads : {leads.Count}");

            foreach (var lead in leads)
            {
                _logger.LogInformation("Running for lead : " + lead.ItemId);
                if (lead.Events != null && lead.Events.Count > 0)
                {
                    _logger.LogInformation($"BEFORE Count of events - {lead.Events.Count} for lead ID  : {lead.ItemId}");

                    var torveraEvents = new List<TorveraEvent>();
                    var keptOrderIds = new HashSet<string>();
                    foreach (var evnt in lead.Events)
                    {
                        // The HashSet Add returns false for an id already kept. Example with
                        // listed ids [A] and events A, B, A, B: the first A is kept, both B events
                        // are kept because B is not listed, and the second A is dropped, leaving
                        // A, B, B.
                        if (!orderIds.Contains(evnt.OrderId.Trim()) || keptOrderIds.Add(evnt.OrderId.Trim()))
                        {
                            torveraEvents.Add(evnt);
                        }
                    }
                    // For each order id in the list, the first event is kept and the extra
                    // copies are dropped.
                    lead.Events = torveraEvents;
                    _logger.LogInformation($"AFTER Count of events - {lead.Events.Count} for lead ID  : {lead.ItemId}");
                }
            }

            // Every loaded lead is written back in one call, including leads whose events were not
            // changed.
            if (leads != null && leads.Count > 0)
                await _externalIssueRepository.UpdateTorveraLeads(leads);

            // Returns true even when no lead matched.
            return true;
        }
    }
}
