/*
 * Runs one scheduled discount promotion step for a user. After validation, the handler loads the
 * person and stops with an AlreadyAvalied error when IsDiscountAvailed returns false. Otherwise it
 * loads the discount, picks a provider from the discount's Identifier and starts the discount
 * journey. The helper then derives the current and next journey states: equal states end the run
 * with InvalidRun, and different ones lead to sending the email for the current state, moving the
 * journey on and removing the schedule that triggered the run.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using FluentValidation;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices.Marketplace.Discount.Contracts;
using Dalsalix.Blocks.Business.Signature.Services.Utilities.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Validator.Marketplace;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Role = DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService.Role;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Marketplace
{
    public class SendDiscountEmailCommandHandler : ICommandHandler<SendDiscountEmailCommand, CommandResponse>
    {
        private readonly ILogger<SendDiscountEmailCommandHandler> _logger;
        private readonly IRepository _repository;
        private readonly IDiscountHelper _discountHelper;
        private readonly IDiscountFactory _discountFactory;
        private readonly SendDiscountEmailCommandValidator _validator;

        public SendDiscountEmailCommandHandler(ILogger<SendDiscountEmailCommandHandler> logger,
            IDiscountFactory discountFactory, IRepository repository, IDiscountHelper discountHelper,
            SendDiscountEmailCommandValidator validator)
        {
            _logger = logger;
            _repository = repository;
            _discountFactory = discountFactory;
            _discountHelper = discountHelper;
            _validator = validator;
        }

        public CommandResponse Handle(SendDiscountEmailCommand command)
        {
            return HandleAsync(command).Result;
        }

        public async Task<CommandResponse> HandleAsync(SendDiscountEmailCommand command)
        {
            _logger.LogInformation(
                $"{MethodBase.GetCurrentMethod()?.DeclaringType?.FullName} - {MethodBase.GetCurrentMethod()?.Name} - Time {DateTime.Now} - For Command - {JsonConvert.SerializeObject(command)} - Entered");

            var validationResult = await _validator.ValidateAsync(command);
            if (!validationResult.IsValid)
            {
                // All validation messages are joined into one comma-separated error log line.
                _logger.LogError(string.Join(",", validationResult.Errors.Select(x => x.ErrorMessage))
                    .TrimEnd(',', ' '));
                return new CommandResponse(validationResult);
            }

            // Used only for the two error returns; the success path builds its own response.
            var response = new DiscountEmailSentResponse();

            var person = await _discountHelper.GetCurrentPerson(command.UserId);

            var canAvail = await _discountHelper.IsDiscountAvailed(command);

            if (!canAvail)
            {
                response.SetError("AlreadyAvalied","Discount already availed!!");
                return response;
            }

            var discount = _repository.GetItem<MarketplaceDiscount>(x => x.ItemId == command.DiscountId);

            // The parse result is ignored, so an Identifier that names no enum member leaves
            // discountEnum at its default value, and the provider for that value is requested.
            Enum.TryParse(discount.Identifier, out DiscountSourcesEnum discountEnum);

            var provider = _discountFactory.GetDiscountProvider(discountEnum);
            // The journey is started before the state check, so it has already been started when
            // the run later ends with InvalidRun; its result is only logged.
            var startJourney = await provider.StartDiscountJourney(discount.ItemId, person.ItemId);
            _logger.LogInformation($"Discount journey status -- {startJourney}");

            // canAvail is always true at this point, because a false value returned above.
            var (currState, nxtState) = _discountHelper.GetDiscountState(command, person, canAvail);
            // With no state change to make, the run ends here without sending the email, updating
            // the journey or removing the schedule.
            if (currState == nxtState)
            {
                response.SetError("InvalidRun", "Can not run the promotion!!!");
                return response;
            }
            // A failed send does not stop the journey update or the schedule removal; it only
            // shows up as EmailSent false in the response.
            var emailSent = await _discountHelper.SendEmail(command, person, currState); 

            var updateStatus = await _discountHelper.UpdateDiscountJourney(provider, discount.ItemId, person, currState, nxtState);
            _logger.LogInformation($"Discount result update status: {updateStatus}");

            await _discountHelper.RemoveRanSchedule(command.ScheduleId);
            
            _logger.LogInformation(
                $"{MethodBase.GetCurrentMethod()?.DeclaringType?.FullName} - {MethodBase.GetCurrentMethod()?.Name} - Time {DateTime.Now} - For Command - {JsonConvert.SerializeObject(command)} - Finished");

            return new DiscountEmailSentResponse()
            {
                DiscountAvailable = true,
                EmailSent = emailSent
            };

        }

    }
}
