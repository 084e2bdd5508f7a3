/*
 * Checks an import-users request and queues the actual import when it passes. The command is
 * validated first. A tenant-admin access token is then created for the caller's tenant and used to
 * look up the referenced file in storage. Only if that lookup returns non-null is an
 * ImportUsersCommand with the same FileId sent to "SignatureBusinessQueue". The boolean tells the
 * caller whether the import was queued, not whether it succeeded.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.UAM;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System.Reflection;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class ImportUsersValidationCommandHandler : ICommandHandler<ImportUsersValidationCommand, bool>
    {
        private readonly global::Services.Validators.ImportUsersFileValidator _validator;

        private readonly ILogger<ImportUsersValidationCommandHandler> _logger;

        private readonly IServiceClient _client;

        private readonly ISecurityContextProvider _securityContextProvider;

        private readonly AccessTokenProvider _tokenProvider;

        private readonly StorageHelper _storageHelperService;

        public ImportUsersValidationCommandHandler(
            global::Services.Validators.ImportUsersFileValidator validator,
            ILogger<ImportUsersValidationCommandHandler> logger,
            IServiceClient client,
                ISecurityContextProvider securityContextProvider,
            AccessTokenProvider tokenProvider,
            StorageHelper storageHelperService)
        {
            _validator = validator;
            _logger = logger;
            _client = client;
            _securityContextProvider = securityContextProvider;
            _tokenProvider = tokenProvider;
            _storageHelperService = storageHelperService;
        }

        public bool Handle(ImportUsersValidationCommand command)
        {
            throw new NotSupportedException();
        }

        public async Task<bool> HandleAsync(ImportUsersValidationCommand command)
        {
            _logger.LogInformation("{DeclaringTypeFullName} - {CurrentMethodName} - Time {DateTimeNow} -For Command - {Command}", MethodBase.GetCurrentMethod()!.DeclaringType!.FullName, MethodBase.GetCurrentMethod()!.Name, DateTime.Now, JsonConvert.SerializeObject(command));

            // Validation failures are not reported back; the caller only sees false.
            var result = _validator.Validate(command);

            if (!result.IsValid)
            {
                return false;
            }

            var securityContext = _securityContextProvider.GetSecurityContext();

            // The token is created for the tenant admin of the caller's tenant, so the storage
            // lookup runs under that identity rather than the caller's own.
            var accessToken = await _tokenProvider.CreateForTenantAdminAsync(securityContext.TenantId);
            var storageFiles = await _storageHelperService.GetFileInfosAsync(new[] { command.FileId }, accessToken);

            if (storageFiles is null)
            {
                return false;
            }

            // Returning true only means the command was handed to the queue; the import itself
            // runs later, wherever that queue is consumed.
            _client.SendToQueue<bool>("SignatureBusinessQueue", new ImportUsersCommand() { FileId = command.FileId });

            return true;
        }
    }
}
