/*
 * A discount provider that hands every operation to the injected TryFreeSignatureDiscount except
 * Validate, which can refuse the discount first. Validate rejects a person who already has a
 * journey record for the discount and has completed at least two matching documents in the last
 * ten days. In every other case TryFreeSignatureDiscount decides.
 */
using Microsoft.Extensions.Logging;
using MongoDB.Driver;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.Entities.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices.Marketplace.Discount.Contracts;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System.Linq.Expressions;

namespace Dalsalix.Blocks.Business.Signature.Services.HelperServices.Marketplace.Discount.Strategies
{
    public class SignatureUnusedDiscount : IDiscountProvider
    {
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly IRepository _repository;
        private readonly IRequestRepository _requestRepository;
        private readonly TryFreeSignatureDiscount _freeAppDiscount;

        public SignatureUnusedDiscount(ISecurityContextProvider securityContextProvider, ILogger<SignatureUnusedDiscount> logger, IRepository repository, IBlocksMongoDbDataContextProvider ecapMongoDbDataContext, IRequestRepository requestRepository, TryFreeSignatureDiscount tryFreeSignatureDiscount)
        {
            _repository = repository;
            _requestRepository = requestRepository;
            _securityContextProvider = securityContextProvider;
            _freeAppDiscount = tryFreeSignatureDiscount;
        }

        /// <summary>
        /// Calculate, Avail, the journey start and update, and GetDiscountFromDatabase return
        /// TryFreeSignatureDiscount's results unchanged.
        /// </summary>
        public Task<MarketplaceDiscount> Calculate()
        {
            return _freeAppDiscount.Calculate();
        }

        public Task<MarketplaceAvailedDiscount> Avail(string discountId, string personId)
        {
            return _freeAppDiscount.Avail(discountId, personId);
        }

        /// <summary>
        /// The person comes from the current security context's user. A document counts when it is
        /// owned by that person's email, is Completed, was created within the last ten UTC days,
        /// and is in the discount's organization. With a journey record and 2 such documents it
        /// returns false; with 1 document, or with no journey record,
        /// TryFreeSignatureDiscount.Validate decides.
        /// </summary>
        public async Task<bool> Validate(string discountId)
        {
            var securityContext = _securityContextProvider.GetSecurityContext();
            var person = await _requestRepository.GetPersonByUserId(securityContext.UserId);

            var marketplaceDiscount = _repository.GetItem<MarketplaceDiscount>(x => x.ItemId == discountId);

            var journeyStateData = _repository.GetItem<DiscountJourneyData>(x => x.DiscountId == discountId && x.PersonId == person.ItemId);

            var documents = _repository.GetItems<Document>(x =>
                x.DocumentOwner.Email == person.Email
                && x.DocumentStatus == DataContext.Entities.DocumentStatus.Completed.ToString()
                && x.CreateDate >= DateTime.UtcNow.Subtract(TimeSpan.FromDays(10))
                && x.OrganizationId == marketplaceDiscount.OrganizationId);

            // Both conditions must hold, and Count() > 1 means at least two documents, so a single
            // completed document does not block the discount.
            if (journeyStateData is not null && documents.Count() > 1)
            {
                return false;
            }

            return await _freeAppDiscount.Validate(discountId);
        }

        public Task<bool> StartDiscountJourney(string discountId, string personId)
        {
            return _freeAppDiscount.StartDiscountJourney(discountId, personId);
        }

        public Task<bool> UpdateDiscountJourney(string discountId, string personId, string currentState, string newState)
        {
            return _freeAppDiscount.UpdateDiscountJourney(discountId, personId, currentState, newState);
        }

        /// <summary>
        /// Virtual, so a subclass can replace the lookup; this version also defers to the wrapped
        /// provider.
        /// </summary>
        public virtual MarketplaceDiscount GetDiscountFromDatabase(SecurityContext securityContext, IMongoDatabase tenantDatabase)
        {
            return _freeAppDiscount.GetDiscountFromDatabase(securityContext, tenantDatabase);
        }
    }
}
