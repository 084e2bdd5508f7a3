/*
 * Decides whether the current user gets a marketplace discount, and records its use and a reminder
 * schedule in the tenant's MongoDB database. Calculate picks an active discount, preferring one
 * for the caller's organization over a common one. It returns that discount only when the caller's
 * person appears as a signatory on a document tagged free_signature. Avail repeats that document
 * check before adding the person to the discount's availed record, and Validate reports whether
 * the person is not yet in that record. StartDiscountJourney writes a per-person reminder timeline
 * once, and UpdateDiscountJourney marks a state's reminder as sent and moves the journey to a new
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MongoDB.Driver;
using MongoDB.Bson;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices.Marketplace.Discount.Contracts;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Entities.Marketplace;

namespace Dalsalix.Blocks.Business.Signature.Services.HelperServices.Marketplace.Discount.Strategies
{
    public class TryFreeSignatureDiscount : IDiscountProvider
    {
        /// <summary>
        /// Collection read by CheckIfDiscountApplicable; it is queried untyped because only field
        /// paths are used.
        /// </summary>
        private const string DocumentsCollection = "Documents";
        private readonly ILogger<TryFreeSignatureDiscount> _logger;
        private readonly IRepository _repository;
        private readonly IBlocksMongoDbDataContextProvider _ecapMongoDbDataContext;
        private readonly IRequestRepository _requestRepository;
        private readonly ISecurityContextProvider _securityContextProvider;

        public TryFreeSignatureDiscount(
            ISecurityContextProvider securityContextProvider,
            ILogger<TryFreeSignatureDiscount> logger,
            IRepository repository,
            IBlocksMongoDbDataContextProvider ecapMongoDbDataContext,
            IRequestRepository requestRepository
        )
        {
            _logger = logger;
            _repository = repository;
            _requestRepository = requestRepository;
            _ecapMongoDbDataContext = ecapMongoDbDataContext;
            _securityContextProvider = securityContextProvider;
        }

        /// <summary>
        /// Resolves the caller's person from the security context user id, then needs both an
        /// active discount and at least one qualifying document. If either is missing the result is
        /// null, so the return value alone does not tell the two cases apart.
        /// </summary>
        public async Task<MarketplaceDiscount> Calculate()
        {
            _logger.LogInformation($"++Calculating disocunt for {nameof(TryFreeSignatureDiscount)}");

            var securityContext = _securityContextProvider.GetSecurityContext();

            var person = await _requestRepository.GetPersonByUserId(securityContext.UserId);

            var tenantDatabase = _ecapMongoDbDataContext.GetTenantDataContext();

            
            MarketplaceDiscount foundDiscount = GetDiscountFromDatabase(securityContext, tenantDatabase);

            if(foundDiscount is null)
            {
                _logger.LogInformation($"++No discount found at all");
                return null;
            }
            else if (await CheckIfDiscountApplicable(tenantDatabase, person.ItemId))
            {
                _logger.LogInformation($"++Discount applicable for person: {person.ItemId} is {JsonConvert.SerializeObject(foundDiscount)}");
                return foundDiscount;
            }

            _logger.LogInformation($"++No discount applicable for person: {person.ItemId}. Not used the free signature before");
            return null;
        }

        /// <summary>
        /// Returns null both when the person has no qualifying document and when any step throws;
        /// otherwise it returns the availed record as stored after the write.
        /// </summary>
        public async Task<MarketplaceAvailedDiscount> Avail(string discountId, string personId)
        {
            try
            {
                var tenantDatabase = _ecapMongoDbDataContext.GetTenantDataContext();
                if(!await CheckIfDiscountApplicable(tenantDatabase, personId))
                {
                    _logger.LogInformation($"Discount not available for personId: {personId}, discountId: {discountId}");
                    return null;
                }
                else
                {
                    var discountFilter = Builders<MarketplaceAvailedDiscount>.Filter.Eq(x => x.DiscountId, discountId);

                    // This read exists only to reuse an existing ItemId in the upsert below.
                    var availedDiscountPre = _repository.GetItem<MarketplaceAvailedDiscount>(x => x.DiscountId == discountId);

                    // Example: an existing record with ItemId a1 keeps a1, no record gives a fresh
                    // GUID, and an existing record whose ItemId is null yields null.
                    var blocksKey = availedDiscountPre?.ItemId ?? (availedDiscountPre == null ? Guid.NewGuid().ToString() : null);

                    var update = Builders<MarketplaceAvailedDiscount>.Update
                        .Set(x => x.ItemId, blocksKey)
                        .Set(x => x.DiscountId, discountId)
                        .Push(x => x.PersonIds, personId);

                    var collection = tenantDatabase.GetCollection<MarketplaceAvailedDiscount>("MarketplaceAvailedDiscounts");

                    // With IsUpsert, a missing record is inserted with the filter's DiscountId,
                    // the key and PersonIds holding just this person; otherwise $push appends the
                    // person, even if it is already in the list.
                    var result = await collection.UpdateOneAsync(discountFilter, update, new UpdateOptions { IsUpsert = true });

                    // Re-read after the write so the returned object carries every person pushed
                    // so far, not only this one.
                    var availedDiscount = (await collection.FindAsync(discountFilter)).FirstOrDefault();

                    _logger.LogInformation($"Discount request -- PersonId: {personId} -- DscountId: {discountId} -- Result: {JsonConvert.SerializeObject(result)}");

                    return availedDiscount;
                }
            }
            catch (System.Exception e)
            {
                _logger.LogError(e.Message);
                return null;
            }
        }

        /// <summary>
        /// True means the caller has not yet availed this discount. It checks only the availed
        /// record, not the document condition that Calculate and Avail use.
        /// </summary>
        public async Task<bool> Validate(string discountId)
        {
            var securityContext = _securityContextProvider.GetSecurityContext();

            var person = await _requestRepository.GetPersonByUserId(securityContext.UserId);

            var availedDiscount = _repository.GetItem<MarketplaceAvailedDiscount>(x => x.DiscountId == discountId && x.PersonIds.Contains(person.ItemId));

            if (availedDiscount != null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Works once per discount and person: an existing journey returns true and nothing
        /// changes. A missing discount throws inside the try, and the method returns false.
        /// </summary>
        public async Task<bool> StartDiscountJourney(string discountId, string personId)
        {
            try
            {
                var discountJourneyExists = await _repository.ExistsAsync<DiscountJourneyData>(x => x.DiscountId == discountId && x.PersonId == personId);

                if(discountJourneyExists)
                {
                    return true;
                }
                var discountData = _repository.GetItem<MarketplaceDiscount>(x => x.ItemId == discountId);
                // Example: RemindAtDays [3, 7] gives INITIAL at now, 3_DAY_REMINDER at now plus 3
                // days and 7_DAY_REMINDER at now plus 7 days, all with Sent false.
                var remindAtDays = new List<RemindAt>
                {
                    new RemindAt
                    {
                        State = "INITIAL",
                        Sent = false,
                        ActivationDate = DateTime.UtcNow
                    }
                };
                remindAtDays.AddRange(discountData.RemindAtDays.Select(x =>
                    {
                        return new RemindAt
                        {
                            State = $"{x}_DAY_REMINDER",
                            ActivationDate = DateTime.UtcNow.AddDays(x),
                            Sent = false
                        };
                    }));

                // Built with the same name format as the activation entries, so a state passed to
                // UpdateDiscountJourney can match an entry by State.
                var tempStates = discountData.RemindAtDays.Select(x => $"{x}_DAY_REMINDER");

                DiscountJourneyData discountJourneyData = new DiscountJourneyData
                {
                    ItemId = Guid.NewGuid().ToString(),
                    DiscountId = discountId,
                    PersonId = personId,
                    States = new List<string>(),
                    StateActivationTimes = remindAtDays,
                    CurrentState = "INITIAL",
                    UpdatedAt = DateTime.UtcNow,
                    InitialMailSent = true
                };

                // With RemindAtDays [3, 7], States becomes INITIAL, 3_DAY_REMINDER,
                // 7_DAY_REMINDER, END; END has no activation entry.
                discountJourneyData.States.Add("INITIAL");
                discountJourneyData.States.AddRange(tempStates);
                discountJourneyData.States.Add("END");

                await _repository.SaveAsync(discountJourneyData, "");
                return true;
            }
            catch (System.Exception e)
            {
                _logger.LogError(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Makes two separate writes, not one atomic update. First the activation entry for
        /// currentState gets Sent set to true, then CurrentState and UpdatedAt change on every
        /// journey for the pair. Returns true whenever no exception is thrown, even if nothing
        /// matched.
        /// </summary>
        public async Task<bool> UpdateDiscountJourney(string discountId, string personId, string currentState, string newState)
        {
            try
            {
                // Index -1 makes the driver emit the positional $ operator, so only the first
                // StateActivationTimes element matched by the ElemMatch in filter is updated.
                var setterUpdate = Builders<DiscountJourneyData>.Update.Set(x => x.StateActivationTimes[-1].Sent, true);
                var update = Builders<DiscountJourneyData>.Update.Set(x => x.CurrentState, newState)
                    .Set(y => y.UpdatedAt, DateTime.UtcNow);
                var filter = Builders<DiscountJourneyData>.Filter.Where(x => x.DiscountId == discountId && x.PersonId == personId) &
                    Builders<DiscountJourneyData>.Filter.ElemMatch(x => x.StateActivationTimes, y => y.State == currentState);

                var filterForUpdateAll = Builders<DiscountJourneyData>.Filter.Where(x => x.DiscountId == discountId && x.PersonId == personId);

                var collection = _ecapMongoDbDataContext.GetTenantDataContext().GetCollection<DiscountJourneyData>("DiscountJourneyDatas");

                // If no entry has State equal to currentState, this matches no journey and nothing
                // is marked sent, yet the state change below still runs.
                var setterResult = collection.UpdateOne(filter, setterUpdate);

                _logger.LogInformation($"Update result: {JsonConvert.SerializeObject(setterResult)}");

                var result = await collection.UpdateManyAsync(filterForUpdateAll, update);

                _logger.LogInformation($"Update result: {JsonConvert.SerializeObject(result)}");

                return true;
            }
            catch (System.Exception e)
            {
                _logger.LogError(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Virtual, so subclasses can override the lookup. An organization-specific discount wins
        /// over a common one; with several matches, the first one Find returns is used, since no
        /// sort is given.
        /// </summary>
        public virtual MarketplaceDiscount GetDiscountFromDatabase(SecurityContext securityContext, IMongoDatabase tenantDatabase)
        {
            var discountCollection = tenantDatabase.GetCollection<MarketplaceDiscount>("MarketplaceDiscounts");

            // Active means Enabled, with the current local time between ValidFrom and ValidUntil,
            // both ends inclusive.
            var discountDatetimeVaildity = Builders<MarketplaceDiscount>.Filter.Where(x => x.ValidFrom <= DateTime.Now) &
                            Builders<MarketplaceDiscount>.Filter.Where(x => x.ValidUntil >= DateTime.Now) &
                            Builders<MarketplaceDiscount>.Filter.Where(x => x.Enabled);

            var discountFilter = Builders<MarketplaceDiscount>.Filter.Eq(x => x.OrganizationId, securityContext.OrganizationId) & discountDatetimeVaildity;

            var discount = discountCollection.Find(discountFilter).FirstOrDefault();

            if (discount == null)
            {
                _logger.LogInformation($"++No organization specific discount found. Searching for common discount");

                // An Eq filter on null matches records whose OrganizationId is null or absent;
                // these are the common discounts searched as a fallback.
                var allOrgDiscounts = Builders<MarketplaceDiscount>.Filter.Eq(x => x.OrganizationId, null) & discountDatetimeVaildity;

                discount = discountCollection.Find(allOrgDiscounts).FirstOrDefault();
            }

            return discount;
        }


        /// <summary>
        /// True when at least one document in Documents lists the person under
        /// Signatories.Person._id and has free_signature in Tags. The two conditions are checked on
        /// the document as a whole, not on a single signatory entry.
        /// </summary>
        private static async Task<bool> CheckIfDiscountApplicable(IMongoDatabase tenantDatabase, string personId)
        {
            var filter = Builders<BsonDocument>.Filter.AnyEq("Signatories.Person._id", personId) & Builders<BsonDocument>.Filter.AnyEq("Tags", "free_signature");

            var counts = await tenantDatabase.GetCollection<BsonDocument>(DocumentsCollection).CountDocumentsAsync(filter);

            return counts > 0;
        }
    }
}
