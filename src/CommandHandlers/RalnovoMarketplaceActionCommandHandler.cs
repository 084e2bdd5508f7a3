/*
 * Looks up a stored marketplace action matching the command through the business repository. The
 * result is wrapped in a response whose Success flag records whether anything was found. No
 * validation happens here; the command is logged as JSON and passed to the repository whole.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Token;
using Dalsalix.Blocks.Business.Signature.Services.Contacts;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System.Reflection;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class RalnovoMarketplaceActionCommandHandler : ICommandHandler<RalnovoMarketplaceActionCommand, RalnovoMarketplaceActionResponse>
    {
        private readonly ILogger<RalnovoMarketplaceActionCommandHandler> _logger;
        private readonly IArcBusinessRepository _arcBusinessRepository;

        public RalnovoMarketplaceActionCommandHandler(ILogger<RalnovoMarketplaceActionCommandHandler> logger, IArcBusinessRepository arcBusinessRepository)
        {
            _logger = logger;
            _arcBusinessRepository = arcBusinessRepository;
        }

        public RalnovoMarketplaceActionResponse Handle(RalnovoMarketplaceActionCommand command)
        {
            throw new NotSupportedException();
        }

        public async Task<RalnovoMarketplaceActionResponse> HandleAsync(RalnovoMarketplaceActionCommand command)
        {
            _logger.LogInformation($"IGB2B Subscription Onboarding - {MethodBase.GetCurrentMethod()!.DeclaringType!.FullName} - {MethodBase.GetCurrentMethod()!.Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");


            // Only null counts as not found, so Success is true for any non-null result. The
            // result itself is returned alongside the flag, so callers can read it directly.
            var result = await _arcBusinessRepository.GetRalnovoMarketplaceAction(command);

            var response = new RalnovoMarketplaceActionResponse()
            {
                Success = result != null,
                RalnovoMarketplaceAction = result
            };

            return response;
        }
    }
}
