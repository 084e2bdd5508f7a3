/*
 * Returns one page of the distinct values of a property, taken over the entities that match a
 * filter. If the command is null, or any of Filter, PropertyName or Entity is null or whitespace,
 * HandleAsync returns an empty response with TotalCount 0. Otherwise FindDisctinctPropertyValues
 * supplies the values. Blank strings or nulls are removed, the remaining count becomes TotalCount,
 * and a zero-based page of PageSize items becomes Data.
 */
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class RunCampaignAggregateCallCommandHandler : ICommandHandler<RunCampaignAggregateCallCommand, RunCampaignAggregateCallResponse>
    {
        private readonly ILogger<RunCampaignAggregateCallCommandHandler> _logger;
        private readonly IRequestRepository _requestRepository;
        private readonly ISecurityContextProvider _securityContextProvider;

        public RunCampaignAggregateCallCommandHandler(ILogger<RunCampaignAggregateCallCommandHandler> logger,IRequestRepository requestRepository,ISecurityContextProvider securityContextProvider)
        {
            _logger = logger;
            _requestRepository = requestRepository;
            _securityContextProvider = securityContextProvider;
        }

        public RunCampaignAggregateCallResponse Handle(RunCampaignAggregateCallCommand command)
        {
            throw new NotSupportedException();
        }

        public async Task<RunCampaignAggregateCallResponse> HandleAsync(RunCampaignAggregateCallCommand command)
        {
            var response = new RunCampaignAggregateCallResponse()
            {
                Data = new List<object>(),
                TotalCount = 0
            };

            if(command == null || string.IsNullOrWhiteSpace(command.Filter) || string.IsNullOrWhiteSpace(command.PropertyName) || string.IsNullOrWhiteSpace(command.Entity))
            {
                return response;
            }
            var matchedDocs = await _requestRepository.FindDisctinctPropertyValues(command.Filter,command.Entity,command.PropertyName);
            if(matchedDocs != null)
            {
                var data = matchedDocs.ToList();
                if (data.Count > 0)
                {
                    // The type test looks only at the first value. If it is a string, OfType keeps
                    // only strings, so any non-string values later in the list are dropped.
                    // Otherwise only nulls are removed and mixed types stay.
                    if (data[0] is string)
                    {
                        var stringData = data.OfType<string>();
                        stringData = stringData.Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
                        response.TotalCount = stringData.Count();
                        // Paging runs after filtering, so TotalCount counts every non-blank value
                        // while Data holds one page. With 25 values, PageNumber 2 and PageSize 10
                        // skip 20 and return the last 5. A PageSize of 0 gives empty Data with the
                        // full count.
                        response.Data = stringData.ToList().Skip(command.PageNumber * command.PageSize).Take(command.PageSize).ToList().OfType<object>().ToList();
                    }
                    else
                    {
                        data = data.Where(x => x is not null).ToList();
                        response.TotalCount = data.Count();
                        response.Data = data.Skip(command.PageNumber*command.PageSize).Take(command.PageSize).ToList();
                    }                   
                }
            }
            return response;
        }
    }
}
