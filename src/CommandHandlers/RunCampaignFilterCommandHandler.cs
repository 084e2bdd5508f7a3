/*
 * Runs a campaign filter and returns the matching documents with their total count. When the
 * command is null or its Filter is blank, HandleAsync returns a default
 * RunCampaignFilterCommandResponse with no repository call. Otherwise it passes the whole command
 * to RunCampaignFilterOnArcLeadAndTimeLine. The two parts of the returned tuple are copied into a
 * new response.
 */
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class RunCampaignFilterCommandHandler : ICommandHandler<RunCampaignFilterCommand, RunCampaignFilterCommandResponse>
    {
        private readonly ILogger<RunCampaignFilterCommandHandler> _logger;
        private readonly IRequestRepository _requestRepository;
        private readonly ISecurityContextProvider _securityContextProvider;

        public RunCampaignFilterCommandHandler(ILogger<RunCampaignFilterCommandHandler> logger,IRequestRepository requestRepository,ISecurityContextProvider securityContextProvider)
        {
            _logger = logger;
            _requestRepository = requestRepository;
            _securityContextProvider = securityContextProvider;
        }

        /// <summary>
        /// Always throws; callers must use HandleAsync.
        /// </summary>
        public RunCampaignFilterCommandResponse Handle(RunCampaignFilterCommand command)
        {
            throw new NotSupportedException();
        }

        public async Task<RunCampaignFilterCommandResponse> HandleAsync(RunCampaignFilterCommand command)
        {
            var response = new RunCampaignFilterCommandResponse();
            if(command == null || string.IsNullOrWhiteSpace(command.Filter))
            {
                return response;
            }

            // Item1 becomes Data and Item2 becomes TotalCount. No paging, filtering or checking of
            // the tuple happens in this handler, so both values come straight from the repository.
            var filterResult = await _requestRepository.RunCampaignFilterOnArcLeadAndTimeLine(command);
            var matchedDocs = filterResult.Item1;
            var totalCount = filterResult.Item2;
            return new RunCampaignFilterCommandResponse()
            {
                TotalCount = totalCount,
                Data = matchedDocs
            };
        }
    }
}
