/*
 * Deletes a marketplace configuration after the command passes validation. Package details tied to
 * that configuration are removed only when the configuration delete reports success. Success
 * returns a default CommandResponse. A failed delete returns a response with BadRequest, and the
 * package details are not touched.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator.Marketplace;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Marketplace
{
    public class DeleteMarketplaceConfigCommandHandler : ICommandHandler<DeleteMarketplaceConfigCommand, CommandResponse>
    {
        private readonly ILogger<DeleteMarketplaceConfigCommandHandler> _logger;
        private readonly IMarketPlaceRepository _marketPlaceRepository;
        private readonly DeleteMarketplaceConfigValidator _validator;

        public DeleteMarketplaceConfigCommandHandler(ILogger<DeleteMarketplaceConfigCommandHandler> logger,
            IMarketPlaceRepository marketPlaceRepository, DeleteMarketplaceConfigValidator validator)
        {
            _logger = logger;
            _marketPlaceRepository = marketPlaceRepository;
            _validator = validator;
        }
        /// <summary>
        /// Blocks on HandleAsync. Exceptions arrive wrapped in an AggregateException.
        /// </summary>
        public CommandResponse Handle(DeleteMarketplaceConfigCommand command)
        {
            return HandleAsync(command).Result;
        }
        public async Task<CommandResponse> HandleAsync(DeleteMarketplaceConfigCommand command)
        {
            _logger.LogInformation($"{System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName} - {System.Reflection.MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}");
            var validationResult = await _validator.ValidateAsync(command);
            if(!validationResult.IsValid)
            {
                return new CommandResponse(validationResult);
            }
            // The configuration goes first, so the package details are removed only after their
            // parent delete succeeds.
            var status = await _marketPlaceRepository.DeleteMarketplaceConfiguration(command.ConfigId);
            if (status)
            {
                // The result of deleting the package details is not checked. The response reports
                // success either way.
                await _marketPlaceRepository.DeleteMarketplacePackageDetailsByConfig(command.ConfigId);
                return new CommandResponse();
            }
            // This line is reached only when status is false, so the status code set here is
            // always BadRequest.
            return new CommandResponse
            {
                HttpStatusCode = status == true ? HttpStatusCode.OK : HttpStatusCode.BadRequest
            };
        }
    }
}
