/*
 * Reports which discounts the current caller can use, for each requested source name. A command
 * that fails validation returns early with the validation result. For each distinct source, the
 * handler gets a provider, asks it to calculate a discount, and keeps the discount only if the
 * provider then validates it by id. Sources are handled one at a time, each awaited in turn. Kept
 * discounts become DiscountData entries carrying either an amount or a percentage, and they are
 * returned as an array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices.Marketplace.Discount.Contracts;
using Dalsalix.Blocks.Business.Signature.Services.Utilities.Marketplace;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DiscountSource = Dalsalix.Blocks.Business.Signature.Services.Utilities.Marketplace.DiscountSourcesEnum;
using Dalsalix.Blocks.Business.Signature.Services.Validator.Marketplace;
using CheckDiscountsCommand = Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace.CheckDiscountsCommand;
using CheckDiscountsCommandResponse = Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace.CheckDiscountsResponse;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Marketplace
{
    public class CheckDiscountsCommandHandler : ICommandHandler<CheckDiscountsCommand, CommandResponse>
    {
        private readonly ILogger<CheckDiscountsCommandHandler> _logger;
        private readonly IDiscountFactory _discountFactory;
        private readonly CheckDiscountsCommandValidator _validator;

        public CheckDiscountsCommandHandler(ILogger<CheckDiscountsCommandHandler> logger, IDiscountFactory discountFactory,
            CheckDiscountsCommandValidator validator)
        {
            _logger = logger;
            _discountFactory = discountFactory;
            _validator = validator;
        }

        /// <summary>
        /// Blocks on HandleAsync. Exceptions arrive wrapped in an AggregateException.
        /// </summary>
        public CommandResponse Handle(CheckDiscountsCommand command)
        {
            return HandleAsync(command).Result;
        }

        public async Task<CommandResponse> HandleAsync(CheckDiscountsCommand command)
        {
            _logger.LogInformation($"{System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName} - {System.Reflection.MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} - For Command - {JsonConvert.SerializeObject(command)} - Entered");

            ValidationResult result = _validator.Validate(command);

            if (result.IsValid == false)
            {
                return new CommandResponse(result);
            }

            var discountData = new List<DiscountData>();
            // Distinct stops a repeated name from querying the same provider twice. For example,
            // ["A","A","B"] makes two provider calls. Names are compared as exact strings.
            foreach (string source in command.Sources.Distinct())
            {
                // The parse result is ignored. A name that does not parse leaves discountType at
                // the enum's zero value, and that value's name is what goes into Type.
                Enum.TryParse(source, out DiscountSource discountType);

                var discountProvider = _discountFactory.GetDiscountProvider(discountType);

                // Calculate takes no arguments, so each provider works out the discount by itself.
                // A null result means the source has nothing to offer, and it is skipped without a
                // log entry.
                var discount = await discountProvider.Calculate();

                if (discount != null)
                {
                    // A discount that fails the provider's own check is logged and skipped, and
                    // the loop moves on to the next source.
                    if (await discountProvider.Validate(discount.ItemId) == false)
                    {
                        _logger.LogInformation($"Discount: {JsonConvert.SerializeObject(discount)} -- invalid");
                        continue;
                    }
                    // UseAmount decides which of the two values is sent, and the other is set to
                    // null. For example, UseAmount true with amount 10 and percentage 5 sends
                    // DiscountAmount 10 and DiscountPercentage null.
                    bool mustUseAmount = discount.UseAmount;
                    discountData.Add(new DiscountData
                    {
                        DiscountId = discount.ItemId,
                        Type = discountType.ToString(),
                        DiscountAmount = mustUseAmount ? discount.DiscountAmount : null,
                        DiscountPercentage = mustUseAmount ? null : discount.DiscountPercentage,
                        ValidFrom = discount.ValidFrom,
                        ValidUntil = discount.ValidUntil
                    });
                }
            }

            _logger.LogInformation($"{System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName} - {System.Reflection.MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} - For Command - {JsonConvert.SerializeObject(command)} - Finished");

            // When no source gives a valid discount, the response holds an empty array rather than
            // null.
            return new CheckDiscountsCommandResponse
            {
                Discounts = discountData.ToArray()
            };
        }
    }
}
