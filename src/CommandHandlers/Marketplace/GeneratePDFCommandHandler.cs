/*
 * Passes a PDF generation command straight to the invoice generator service, with no validator,
 * and turns its boolean result into a response. True gives a default CommandResponse. False gives
 * a response built from a validation result holding one "Error" failure that says the invoice
 * could not be generated.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices.Marketplace;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Marketplace
{
    public class GeneratePDFCommandHandler : ICommandHandler<GeneratePDFCommand, CommandResponse>
    {
        private readonly ILogger<GeneratePDFCommandHandler> _logger;
        private readonly MarketplaceInvoiceGeneratorService _marketplaceInvoiceGeneratorService;

        public GeneratePDFCommandHandler(ILogger<GeneratePDFCommandHandler> logger, MarketplaceInvoiceGeneratorService marketplaceInvoiceGeneratorService)
        {
            _logger = logger;
            _marketplaceInvoiceGeneratorService = marketplaceInvoiceGeneratorService;
        }
        /// <summary>
        /// Blocks on HandleAsync. Exceptions arrive wrapped in an AggregateException.
        /// </summary>
        public CommandResponse Handle(GeneratePDFCommand command)
        {
            return HandleAsync(command).Result;
        }
        public async Task<CommandResponse> HandleAsync(GeneratePDFCommand command)
        {
             _logger.LogInformation($"{System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName} - {System.Reflection.MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {System.Text.Json.JsonSerializer.Serialize(command)}");

             var processStatus = await _marketplaceInvoiceGeneratorService.Process(command);

            // The failure is wrapped as a ValidationResult, so callers receive it the same way
            // other handlers return validation errors.
            return processStatus ? new CommandResponse() : new CommandResponse(new ValidationResult(new List<ValidationFailure>()
                    {
                        new ValidationFailure("Error", "Failed to generate invoice"),
                    }));
        }
    }
}
