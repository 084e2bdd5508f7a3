/*
 * Deletes one marketplace package detail by PackageId after the command passes validation. A
 * successful delete returns a default CommandResponse. A failed one returns a response whose
 * status is BadRequest. Validation failures return early with the validation result, before the
 * repository is called.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator.Marketplace;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Marketplace
{
    public class DeleteMarketplacePackageDetailCommandHandler : ICommandHandler<DeleteMarketplacePackageDetailCommand, CommandResponse>
    {
        private readonly ILogger<DeleteMarketplacePackageDetailCommandHandler> _logger;
        private readonly IMarketPlaceRepository _marketPlaceRepository;
        private readonly DeleteMarketplacePackageDetailValidator _validator;

        public DeleteMarketplacePackageDetailCommandHandler(ILogger<DeleteMarketplacePackageDetailCommandHandler> logger,
            IMarketPlaceRepository marketPlaceRepository, DeleteMarketplacePackageDetailValidator validator)
        {
            _logger = logger;
            _marketPlaceRepository = marketPlaceRepository;
            _validator = validator;
        }
        /// <summary>
        /// Blocks on HandleAsync. Exceptions arrive wrapped in an AggregateException.
        /// </summary>
        public CommandResponse Handle(DeleteMarketplacePackageDetailCommand command)
        {
            return HandleAsync(command).Result;
        }
        public async Task<CommandResponse> HandleAsync(DeleteMarketplacePackageDetailCommand command)
        {
            _logger.LogInformation($"{System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName} - {System.Reflection.MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
            var validationResult = await _validator.ValidateAsync(command);
            if(!validationResult.IsValid)
            {
                return new CommandResponse(validationResult);
            }
           // The repository's boolean result alone decides which response is returned.
           var status = await _marketPlaceRepository.DeleteMarketplacePackageDetail(command.PackageId);
            if (status)
            {
                return new CommandResponse();
            }
            // Only a false status reaches this point, so the conditional always gives BadRequest.
            return new CommandResponse
            {
                HttpStatusCode = status == true ? HttpStatusCode.OK : HttpStatusCode.BadRequest
            };
        }
    }
}
