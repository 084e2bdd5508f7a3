/*
 * Answers whether an organization counts as external by checking for marketplace subscriptions
 * stored under its id. HandleAsync logs the incoming query, reads the caller's security context
 * and applies a guard on the organization id. It then asks the repository for subscriptions and
 * wraps a true or false result in a TokenCustomResponse built through CustomTokenResponse. The
 * synchronous Handle is not supported.
 */
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Token;
using Dalsalix.Blocks.Business.Signature.Services.Queries;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.QueryHandlers
{
    public class CheckIfExternalUserQueryHandler : IQueryHandler<CheckIfExternalUserQuery, TokenCustomResponse>
    {
        private readonly IArcBusinessRepository _arcBusinessRepository;
        private readonly ILogger<GetCalendarConfigQueryHandler> _logger;
        private readonly ISecurityContextProvider _securityContextProvider;
        public CheckIfExternalUserQueryHandler(IArcBusinessRepository arcBusinessRepository,
            ILogger<GetCalendarConfigQueryHandler> logger, ISecurityContextProvider securityContextProvider)
        {
            _logger = logger;
            _arcBusinessRepository = arcBusinessRepository;
            _securityContextProvider = securityContextProvider;
        }
        /// <summary>
        /// Callers must use HandleAsync, because this path always throws NotSupportedException.
        /// </summary>
        public TokenCustomResponse Handle(CheckIfExternalUserQuery command)
        {
            throw new NotSupportedException();
        }
        public async Task<TokenCustomResponse> HandleAsync(CheckIfExternalUserQuery command)
        {
            _logger.LogInformation(
             $"{System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName} - {System.Reflection.MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}",
             Array.Empty<object>());

            var securiyContext = _securityContextProvider.GetSecurityContext();
            // When this guard holds, an error response is returned and the repository is never
            // queried.
            if (string.IsNullOrWhiteSpace(command.OrganizationId) && securiyContext.OrganizationId == command.OrganizationId)
            {
                return CustomTokenResponse.Build().WithError("Please provide your organizationId!");
            }

            var ralnoVoProps = await _arcBusinessRepository.GetRalnovoMarketplacesSubscriptionByOrgId(command.OrganizationId);
            // Null and an empty list are treated alike and give false. Any entry at all gives
            // true, whatever its contents.
            if (ralnoVoProps == null || ralnoVoProps.Count == 0)
            {
                return CustomTokenResponse.Build().WithResult(false);
            }
            return CustomTokenResponse.Build().WithResult(true);
        }
    }
}
