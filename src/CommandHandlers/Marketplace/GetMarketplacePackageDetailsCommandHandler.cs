/*
 * Serves a read request for marketplace package details. HandleAsync logs the serialized command,
 * runs the injected validator, queries the repository by main feature id and name, and copies each
 * returned package and its consumption details into response DTOs. Every outcome is wrapped by the
 * MarketplaceCustomResponse builder with an HTTP status code. Success gives OK with the projected
 * array. Failure gives BadRequest with per-property validation errors, a fixed message when the
 * repository returns null, or the exception message when anything inside the try block throws.
 */
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator.Marketplace;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Marketplace
{
    public class GetMarketplacePackageDetailsCommandHandler : ICommandHandler<GetMarketplacePackageDetailsCommand, MarketplaceResponse>
    {
        private readonly GetMarketplacePackageDetailsValidator _validator;
        private readonly IMarketPlaceRepository _marketPlaceRepository;
        private readonly ILogger<GetMarketplacePackageDetailsCommandHandler> _logger;
        public GetMarketplacePackageDetailsCommandHandler(GetMarketplacePackageDetailsValidator validator, IMarketPlaceRepository marketPlaceRepository, ILogger<GetMarketplacePackageDetailsCommandHandler> logger)
        {
            _logger = logger;
            _validator = validator;
            _marketPlaceRepository = marketPlaceRepository;
        }

        public async Task<MarketplaceResponse> HandleAsync(GetMarketplacePackageDetailsCommand command)
        {
            // The entry log sits before the try block, so an exception while building or
            // serializing this message reaches the caller instead of becoming a BadRequest
            // response.
            _logger.LogInformation($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} - {MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonSerializer.Serialize(command)}");
            try
            {
                var validationResult = await _validator.ValidateAsync(command);
                if (!validationResult.IsValid)
                {
                    // Each validation failure becomes one ErrorSpecification holding its property
                    // name and message, so a command that breaks two rules yields a two-element
                    // error array.
                    var validationError = validationResult.Errors.Select(x => new ErrorSpecification { PropertyName = x.PropertyName, ErrorMessage = x.ErrorMessage }).ToArray();
                    return MarketplaceCustomResponse.Build().WithErrors(validationError).WithStatusCode(HttpStatusCode.BadRequest);
                }

                var result = await _marketPlaceRepository.GetMarketplacePackageDetails(command.MainFeatureId,command.Name);
                // Only null counts as a failed lookup; an empty collection falls through and
                // returns OK with an empty array.
                if (result == null)
                {
                    return MarketplaceCustomResponse.Build().WithError("Action has not been performed!").WithStatusCode(HttpStatusCode.BadRequest);
                }
                // The projection copies only selected fields. Select runs on each package's
                // ConsumptionDetails, so a package whose ConsumptionDetails is null throws, and
                // the catch block reports it as BadRequest.
                var response = result.Select(cur => new MarketplacePackageDetailsResponse
                {
                    Region = cur.Region,
                    AppName = cur.AppName,
                    MainFeatureId = cur.MainFeatureId,
                    FeatureId = cur.FeatureId,
                    Name = cur.Name,
                    ConsumptionDetails = cur.ConsumptionDetails.Select(curConsumptionDetails => new PackageDetailsConsumptionDetails
                    {
                        ConsumptionDetailsKey = curConsumptionDetails.ConsumptionDetailsKey,
                        Quantity = curConsumptionDetails.Quantity,
                        QuantityDescriptionKey = curConsumptionDetails.QuantityDescriptionKey,
                        Price = curConsumptionDetails.Price,
                        TaxInPercentage = curConsumptionDetails.TaxInPercentage
                    }).ToArray()
                }).ToArray();
                return MarketplaceCustomResponse.Build().WithStatusCode(HttpStatusCode.OK).WithResult(response);

            }
            catch (Exception ex)
            {
                // Any exception inside the try block, including one from the repository, is
                // returned as BadRequest with the raw exception message.
                return MarketplaceCustomResponse.Build().WithError(ex.Message).WithStatusCode(HttpStatusCode.BadRequest);
            }
        }
    }
}
