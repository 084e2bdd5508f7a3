/*
 * Handles free-app events by handing each one to the discount helper and returning its result.
 * Start and end log lines surround the call. The tenant allow-list check runs first in the base
 * class, so events from other tenants never reach this code.
 */
using Microsoft.Extensions.Logging;
using Dalsalix.Blocks.Business.Signature.Services.Events;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices.Marketplace.Discount.Contracts;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.EventHandlers
{
    public class FreeAppEventHandler : FilteredTenantEventHandler<FreeAppEvent, bool>
    {
        private readonly IDiscountHelper _discountHelper;
        private readonly ILogger<FreeAppEventHandler> _logger;

        public FreeAppEventHandler(IDiscountHelper discountHelper,
                                   ILogger<FreeAppEventHandler> logger)
        {
            _discountHelper = discountHelper;
            _logger = logger;
        }

        public override async Task<bool> HandleEventAsync(FreeAppEvent @event)
        {
            _logger.LogInformation($"Started {nameof(FreeAppEventHandler)} -- {nameof(HandleEventAsync)}");
            // Exceptions from the helper are not caught here; they skip the end log line and reach
            // the caller.
            var response = await _discountHelper.ProcessFreeAppDiscount(@event);
            _logger.LogInformation($"Ended {nameof(FreeAppEventHandler)} -- {nameof(HandleEventAsync)} -- with status: {response}");
            return response;
        }  
    }
}
