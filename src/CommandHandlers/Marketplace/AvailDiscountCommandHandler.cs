/*
 * Checks an avail-discount request and records the avail for the signed-in user. A command that
 * fails validation returns a response built from the validation result, and nothing else is looked
 * up. Otherwise the handler loads the discount record by its id and finds the current person from
 * the security context. The record's Identifier picks the discount provider, and that provider's
 * Avail call decides the outcome: a null record gives Allowed false with the DiscountUnavailable
 * error, and anything else gives Allowed true.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices.Marketplace.Discount.Contracts;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Utilities.Marketplace;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DiscountSource = Dalsalix.Blocks.Business.Signature.Services.Utilities.Marketplace.DiscountSourcesEnum;
using Dalsalix.Blocks.Business.Signature.Services.Validator.Marketplace;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers.Marketplace
{
    public class AvailDiscountCommandHandler : ICommandHandler<AvailDiscountCommand, CommandResponse>
    {
        private readonly ILogger<AvailDiscountCommandHandler> _logger;
        private readonly IDiscountFactory _discountFactory;
        private readonly IRepository _repository;
        private readonly IRequestRepository _requestRepository;
        private readonly ISecurityContextProvider _securityProvider;
        private readonly AvailDiscountCommandValidator _validator;

        public AvailDiscountCommandHandler(ILogger<AvailDiscountCommandHandler> logger, IDiscountFactory discountFactory, IRepository repository,
            IRequestRepository requestRepository, ISecurityContextProvider securityProvider, AvailDiscountCommandValidator validator)
        {
            _logger = logger;
            _repository = repository;
            _discountFactory = discountFactory;
            _requestRepository = requestRepository;
            _securityProvider = securityProvider;
            _validator = validator;
        }

        /// <summary>
        /// Blocks the caller until the async path finishes. Exceptions from HandleAsync reach the
        /// caller wrapped in an AggregateException.
        /// </summary>
        public CommandResponse Handle(AvailDiscountCommand command)
        {
            return HandleAsync(command).Result;
        }

        public async Task<CommandResponse> HandleAsync(AvailDiscountCommand command)
        {
            // Every run logs an Entered line. A run that ends early on a validation failure logs
            // no matching Finished line.
            _logger.LogInformation($"{System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName} - {System.Reflection.MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} - For Command - {JsonConvert.SerializeObject(command)} - Entered");

            ValidationResult result = await _validator.ValidateAsync(command);

            if (result.IsValid == false)
            {
                return new CommandResponse(result);
            }

            // Finds the discount by matching ItemId to the command's DiscountId. The record's
            // Identifier then chooses the provider below.
            var info = _repository.GetItem<Dalsalix.Blocks.Business.Signature.Services.Entities.MarketplaceDiscount>(x => x.ItemId == command.DiscountId);

            var response = new AvailDiscountResponse();

            Person person = await GetCurrentPerson();
            // The return value of TryParse is ignored. If Identifier does not name a
            // DiscountSource member, source keeps the enum's zero value, and the provider for that
            // value is used.
            Enum.TryParse(info.Identifier, out DiscountSource source);

            // The provider receives the discount's ItemId and the person's ItemId, not the command
            // itself. A null result means the provider would not record the avail.
            var availedRecord = await _discountFactory.GetDiscountProvider(source).Avail(info.ItemId, person.ItemId);

            // Allowed starts as true and is changed only when the provider returns no record.
            response.Allowed = true;
            if (availedRecord == null)
            {
                response.Allowed = false;
                response.SetError("DiscountUnavailable", "Discount not available");
            }

            _logger.LogInformation($"{System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName} - {System.Reflection.MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} - For Command - {JsonConvert.SerializeObject(command)} - Finished");

            return response;
        }

        /// <summary>
        /// Reads the UserId from the current security context and maps it to a Person through the
        /// request repository.
        /// </summary>
        private async Task<Person> GetCurrentPerson()
        {
            SecurityContext context = _securityProvider.GetSecurityContext();
            return await _requestRepository.GetPersonByUserId(context.UserId);
        }
    }
}
