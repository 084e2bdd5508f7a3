/*
 * Saves a role's feature mapping through the UAM service client. It acts under a token built from
 * the caller's security context with the "globaladmin" role added. HandleAsync logs the command as
 * JSON, then obtains that token. It copies the role name and the feature ids to add and remove
 * into a SaveFeatureCommand, and returns the UAM response unchanged. Handle is a blocking wrapper
 * over HandleAsync.
 */
using Dalsalix.Blocks.Business.Signature.Services.Commands;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Uam.Commands;
using DalsalixBlocks.Uam.Driver;

using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.CommandHandlers
{
    public class SaveFeatureRoleMapCommandHandler : ICommandHandler<SaveFeatureRoleMapCommand, CommandResponse>
    {
        private readonly IUamServiceClient _uamServiceClient;
        private readonly ILogger<SaveFeatureRoleMapCommandHandler> _logger;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly AccessTokenProvider _accessTokenProvider;
        public SaveFeatureRoleMapCommandHandler(ILogger<SaveFeatureRoleMapCommandHandler> logger, IUamServiceClient uamServiceClient, ISecurityContextProvider securityContextProvider, AccessTokenProvider accessTokenProvider)
        {
            _logger = logger;
            _uamServiceClient = uamServiceClient;
            _securityContextProvider = securityContextProvider;
            _accessTokenProvider = accessTokenProvider;
        }
        public CommandResponse Handle(SaveFeatureRoleMapCommand command)
        {
            return HandleAsync(command).Result;
        }
        public async Task<CommandResponse> HandleAsync(SaveFeatureRoleMapCommand command)
        {

            // The whole command is serialized into the log line, so every field of the request
            // appears in the log.
            _logger.LogInformation($"{MethodInfo.GetCurrentMethod().DeclaringType.FullName} - {MethodInfo.GetCurrentMethod().Name} - Time {DateTime.Now} -" +
              $"For Command - {JsonConvert.SerializeObject(command)}");



            // The token must exist before the UAM call, because SaveFeature takes it as an
            // explicit argument.
            var accesstoken = await GetTheAccessTokenOfAdmin();

            return await _uamServiceClient.SaveFeature(new SaveFeatureCommand()
            {
                RoleName = command.RoleName,
                FeatureIdsToBeRemoved = command.FeatureIdsToBeRemoved,
                NewFeatureIds = command.NewFeatureIds
            }, accesstoken);
        }

        /// <summary>
        /// Builds a one-day token for the current caller, copying identity, tenant, site and origin
        /// from the security context. It appends "globaladmin" to the caller's existing roles
        /// rather than replacing them, so a caller with ["companyadmin"] gets ["companyadmin",
        /// "globaladmin"]. The AccessToken field starts empty and the provider returns the created
        /// token string.
        /// </summary>
        private async Task<string> GetTheAccessTokenOfAdmin()
        {
            var context = _securityContextProvider.GetSecurityContext();
            var tokenInfo = new TokenInfo
            {
                AccessToken = string.Empty,
                DisplayName = context.DisplayName,
                Email = context.Email,
                Language = context.Language,
                LifeSpan = TimeSpan.FromDays(1),
                Origin = context.RequestOrigin,
                PhoneNumber = context.PhoneNumber,
                Roles = context.Roles.Concat(new[] { "globaladmin" }),
                SiteId = context.SiteId,
                SiteName = context.SiteName,
                TenantId = context.TenantId,
                UserId = context.UserId,
                UserName = context.UserName
            };

            return await _accessTokenProvider.CreateForUserAsync(tokenInfo);
        }
    }
}
