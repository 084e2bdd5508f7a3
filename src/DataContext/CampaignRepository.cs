/*
 * Reads and writes campaign data held in tenant MongoDB collections: A/B test campaigns, email
 * templates, survey forms and their responses, campaign configuration, custom events and event
 * logs. Every method does the same three steps: get the tenant data context, open the collection
 * named after the entity type plus "s", then run one query, count, aggregation or update against a
 * filter it builds. Twelve methods scope that filter to an organization, either the current one
 * from the security context or one passed in, while the rest match only on ids. The only shared
 * state is the two injected providers, so the methods do not depend on each other or on call
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MongoDB.Driver;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.MailService;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Arc.Entities.ArcCampaign;
using MongoDB.Bson;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.UltimateCampaign;

namespace Dalsalix.Blocks.Business.Signature.Services.DataContext
{
    /// <summary>
    /// Repository behind ICampaignRepository. Each call opens its collection fresh, so it keeps no
    /// cached data or open cursor between calls.
    /// </summary>
    public class CampaignRepository : ICampaignRepository
    {
        /// <summary>
        /// Supplies the tenant data context that every collection lookup in this class goes
        /// through.
        /// </summary>
        private readonly IBlocksMongoDbDataContextProvider _blocksMongoDbDataContextProvider;
        /// <summary>
        /// Supplies the current organization id that many filters use to keep results inside the
        /// caller's organization.
        /// </summary>
        private readonly ISecurityContextProvider _securityContextProvider;
        public CampaignRepository(IBlocksMongoDbDataContextProvider blocksMongoDbDataContextProvider, ISecurityContextProvider securityContextProvider)
        {
            _blocksMongoDbDataContextProvider = blocksMongoDbDataContextProvider;
            _securityContextProvider = securityContextProvider;
        }

        /// <summary>
        /// Returns one page of the organization's A/B test campaigns plus the count of all matches.
        /// Paging is zero-based: PageNumber 2 with PageSize 10 skips 20 documents and returns at
        /// most 10.
        /// </summary>
        public async Task<(IEnumerable<ABTestCampaign> ABTestCampaigns, long totalCount)> GetABTestCampaigns(GetABTestCampaignsCommand command)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ABTestCampaign>(
                 string.Concat(typeof(ABTestCampaign).Name, "s"));
            var filter = Builders<ABTestCampaign>.Filter.Eq(x => x.OrganizationId, _securityContextProvider.GetSecurityContext().OrganizationId);
            // SortOrder is compared case-insensitively, so "desc" or "Desc" sort descending and
            // any other value sorts ascending. OrderBy is used as a raw field name.
            var sort = (command.SortOrder.ToUpper() == "DESC")
                ? Builders<ABTestCampaign>.Sort.Descending(command.OrderBy)
                : Builders<ABTestCampaign>.Sort.Ascending(command.OrderBy);

            if (!string.IsNullOrWhiteSpace(command.Filter))
            {
                // The caller's filter string is converted into a filter definition and ANDed with
                // the organization filter, so it can narrow the results but cannot widen them
                // beyond the organization.
                filter &= command.Filter;
            }

            // The fluent calls build a single find request. The server applies the sort before
            // skip and limit, even though Sort appears last in the chain.
            var aBTestCampaign = await collection.Find(filter)
                .Skip(command.PageNumber * command.PageSize)
                .Limit(command.PageSize)
                .Sort(sort)
                .ToListAsync();

            // The total comes from a separate count with the same filter and ignores paging. It is
            // a second round trip, so it may not match the page exactly if the data changes in
            // between.
            var totalCount = await collection.CountDocumentsAsync(filter);

            return (aBTestCampaign, totalCount);
        }
        /// <summary>
        /// Looks up one A/B test campaign by id within an organization. A null or empty
        /// organizationId falls back to the current organization, and the method returns null when
        /// nothing matches.
        /// </summary>
        public async Task<ABTestCampaign> GetABTestCampaign(string itemId, string organizationId = null)
        {
            if (string.IsNullOrEmpty(organizationId))
            {
                organizationId = _securityContextProvider.GetSecurityContext().OrganizationId;
            }

            var filter = Builders<ABTestCampaign>.Filter.Eq(x => x.ItemId, itemId) & Builders<ABTestCampaign>.Filter.Eq(x => x.OrganizationId, organizationId);

            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ABTestCampaign>(
                 string.Concat(typeof(ABTestCampaign).Name, "s"));

            var aBTestCampaign = await collection.Find(filter).FirstOrDefaultAsync();

            return aBTestCampaign;
        }

        /// <summary>
        /// Matches on ItemId alone with no organization filter. Returns null when no template
        /// exists.
        /// </summary>
        public async Task<EmailTemplate> GetEmailTemplate(string itemId)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<EmailTemplate>(
                 string.Concat(typeof(EmailTemplate).Name, "s"));

            var emailTemplate = await collection.Find(x => x.ItemId == itemId).FirstOrDefaultAsync();

            return emailTemplate;
        }

        /// <summary>
        /// Returns true once the insert completes. Any failure, such as a duplicate key, surfaces
        /// as an exception from InsertOneAsync rather than as false.
        /// </summary>
        public async Task<bool> InsertEmailTemplate(EmailTemplate payload)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<EmailTemplate>(
                 string.Concat(typeof(EmailTemplate).Name, "s"));

            await collection.InsertOneAsync(payload);

            return true;
        }


        /// <summary>
        /// Replaces the campaign's whole CampaignIds subdocument rather than individual fields. If
        /// WinningCampaignId is omitted, any stored winner is overwritten with null.
        /// </summary>
        public async Task<bool> UpdateABTestCampaignIds(
            string ABTestCampaignId,
            string ACampaignId,
            string BCampaignId,
            string WinningCampaignId = null,
            string OrganizationId = null
        )
        {
            var campaignIds = new CampaignIds
            {
                ACampaignId = ACampaignId,
                BCampaignId = BCampaignId,
                WinningCampaignId = WinningCampaignId
            };

            // An empty organization id falls back to the current organization, the same as
            // GetABTestCampaign.
            if (string.IsNullOrEmpty(OrganizationId))
            {
                OrganizationId = _securityContextProvider.GetSecurityContext().OrganizationId;
            }

            var filter = Builders<ABTestCampaign>.Filter.Eq(x => x.ItemId, ABTestCampaignId) & Builders<ABTestCampaign>.Filter.Eq(x => x.OrganizationId, OrganizationId);

            var update = Builders<ABTestCampaign>.Update.Set(x => x.CampaignIds, campaignIds);

            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ABTestCampaign>(
                 string.Concat(typeof(ABTestCampaign).Name, "s"));

            var result = await collection.UpdateOneAsync(filter, update);
            // IsAcknowledged reports only that the server accepted the write. It is still true
            // when no document matched the id and nothing changed.
            return result.IsAcknowledged;
        }

        /// <summary>
        /// Sets the Status string of one A/B test campaign. The organization always comes from the
        /// security context, and the return value has the same acknowledged-only meaning as in
        /// UpdateABTestCampaignIds.
        /// </summary>
        public async Task<bool> UpdateStatusOfABTestCampaign(
            string ABTestCampaignId,
            string Status
        )
        {

            var filter = Builders<ABTestCampaign>.Filter.Eq(x => x.ItemId, ABTestCampaignId) & Builders<ABTestCampaign>.Filter.Eq(x => x.OrganizationId, _securityContextProvider.GetSecurityContext().OrganizationId);

            var update = Builders<ABTestCampaign>.Update.Set(x => x.Status, Status);

            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ABTestCampaign>(
                 string.Concat(typeof(ABTestCampaign).Name, "s"));

            var result = await collection.UpdateOneAsync(filter, update);
            return result.IsAcknowledged;
        }

        /// <summary>
        /// Chooses between campaigns A and B by totalling the Count of their domain performance
        /// records for one event type, then loads the chosen ArcCampaign. Returns null if that
        /// campaign document does not exist.
        /// </summary>
        public async Task<ArcCampaign> GetWinningCampaign(string ACampaignId, string BCampaignId, string EventType, string OrganizationId)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcCampaignDomainPerformance>(
                 string.Concat(typeof(ArcCampaignDomainPerformance).Name, "s"));

            var filter = Builders<ArcCampaignDomainPerformance>.Filter.Eq(x => x.CampaignId, ACampaignId) &
            Builders<ArcCampaignDomainPerformance>.Filter.Eq(x => x.EventType, EventType) &
            Builders<ArcCampaignDomainPerformance>.Filter.Eq(x => x.OrganizationId, OrganizationId);

            var result = await collection.Find(filter).ToListAsync();

            // Campaign A can have several performance records, one per document, so they are
            // summed. For example, records of 5 and 3 give countA 8.
            var countA = result.Sum(x => x.Count);

            var filterB = Builders<ArcCampaignDomainPerformance>.Filter.Eq(x => x.CampaignId, BCampaignId) &
                        Builders<ArcCampaignDomainPerformance>.Filter.Eq(x => x.EventType, EventType) &
                        Builders<ArcCampaignDomainPerformance>.Filter.Eq(x => x.OrganizationId, OrganizationId);

            var resultB = await collection.Find(filterB).ToListAsync();
            var countB = resultB.Sum(x => x.Count);

            // Ties go to A. With countA 8 and countB 8 the winner is A, and when neither campaign
            // has any records both totals are 0 and A is still chosen.
            var campignId = countA >= countB ? ACampaignId : BCampaignId;

            var filterCampaign = Builders<ArcCampaign>.Filter.Eq(x => x.ItemId, campignId) &
            Builders<ArcCampaign>.Filter.Eq(x => x.OrganizationId, OrganizationId);

            var collectionCampaign = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcCampaign>(
                 string.Concat(typeof(ArcCampaign).Name, "s"));

            var winningCampaign = await collectionCampaign.Find(filterCampaign).FirstOrDefaultAsync();

            return winningCampaign;

        }

        /// <summary>
        /// Returns one page of the organization's survey forms with the full match count, using the
        /// same zero-based paging and ANDed caller filter as GetABTestCampaigns.
        /// </summary>
        public async Task<(IEnumerable<CampaignSurveyForm> campaignSurveyForms, long totalCount)> GetCampaignSurveyForms(GetCampaignSurveysCommand command)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<CampaignSurveyForm>(
                 string.Concat(typeof(CampaignSurveyForm).Name, "s"));
            var filter = Builders<CampaignSurveyForm>.Filter.Eq(x => x.OrganizationId, _securityContextProvider.GetSecurityContext().OrganizationId);

            if (!string.IsNullOrWhiteSpace(command.Filter))
            {
                filter &= command.Filter;
            }

            // Sorts by CreateDate descending, so page 0 holds the newest forms.
            var campaignSurveyForm = await collection.Find(filter).Sort(new BsonDocument("CreateDate", -1)).Skip(command.PageNumber * command.PageSize).Limit(command.PageSize)
                .ToListAsync();

            var totalCount = await collection.CountDocumentsAsync(filter);

            return (campaignSurveyForm, totalCount);
        }

        /// <summary>
        /// Counts "Click" events for one campaign and media item, grouped by EventSource.
        /// </summary>
        public async Task<IEnumerable<CampaignCustomEventCount>> GetCampaignCustomEventsCount(GetCampaignCustomEventsCountCommand command)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcCampaignCustomEvent>(
                string.Concat(typeof(ArcCampaignCustomEvent).Name, "s")
            );
            var filter = Builders<ArcCampaignCustomEvent>.Filter.Eq(x => x.OrganizationId, _securityContextProvider.GetSecurityContext().OrganizationId) &
            Builders<ArcCampaignCustomEvent>.Filter.Eq(x => x.CampaignId, command.CampaignId) &
            Builders<ArcCampaignCustomEvent>.Filter.Eq(x => x.MediaId, command.MediaId) &
            Builders<ArcCampaignCustomEvent>.Filter.Eq(x => x.EventType, "Click");

            // Produces one result per distinct EventSource. For example, three clicks from source
            // X and one from source Y give X with 3 and Y with 1. When nothing matches, the list
            // is empty.
            var result = await collection.Aggregate()
            .Match(filter)
            .Group(x => x.EventSource, g => new CampaignCustomEventCount
            {
                EventSource = g.Key,
                EventCount = g.Count()
            })
            .ToListAsync();

            return result;
        }
        /// <summary>
        /// Looks up a survey form by ItemId alone with no organization filter, returning null when
        /// it is missing.
        /// </summary>
        public async Task<CampaignSurveyForm> GetCampaignSurveyForm(string campaignSurveyFormId)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<CampaignSurveyForm>(
                 string.Concat(typeof(CampaignSurveyForm).Name, "s"));
            var filter = Builders<CampaignSurveyForm>.Filter.Eq(x => x.ItemId, campaignSurveyFormId);

            var campaignSurveyForm = await collection.Find(filter).FirstOrDefaultAsync();

            return campaignSurveyForm;
        }
        /// <summary>
        /// Looks up a campaign by ItemId alone with no organization filter, returning null when it
        /// is missing.
        /// </summary>
        public async Task<ArcCampaign> GetArcCampaign(string campaignId)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcCampaign>(
                 string.Concat(typeof(ArcCampaign).Name, "s"));
            var filter = Builders<ArcCampaign>.Filter.Eq(x => x.ItemId, campaignId);

            var campaign = await collection.Find(filter).FirstOrDefaultAsync();

            return campaign;
        }

        /// <summary>
        /// Looks up a lead timeline document by ItemId, returning null when it is missing.
        /// </summary>
        public async Task<ArcLeadAndTimeLine> GetArcLeadAndTimeLine(string leadId)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcLeadAndTimeLine>(
                 string.Concat(typeof(ArcLeadAndTimeLine).Name, "s"));
            var filter = Builders<ArcLeadAndTimeLine>.Filter.Eq(x => x.ItemId, leadId);

            var lead = await collection.Find(filter).FirstOrDefaultAsync();

            return lead;
        }

        /// <summary>
        /// Finds the response that a lead submitted for a given form within a given campaign. All
        /// three ids must match, and the first match is returned, or null if there is none.
        /// </summary>
        public async Task<CampaignSurveyFormResponse> GetCampaignSurveyFormResponse(CampaignSurveySubmissionCommand command)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<CampaignSurveyFormResponse>(
                 string.Concat(typeof(CampaignSurveyFormResponse).Name, "s"));

            var filter = Builders<CampaignSurveyFormResponse>.Filter.Eq(x => x.CampaignId, command.CampaignId)
            & Builders<CampaignSurveyFormResponse>.Filter.Eq(x => x.CampaignSurveyFormId, command.CampaignSurveyFormId)
            & Builders<CampaignSurveyFormResponse>.Filter.Eq(x => x.LeadId, command.LeadId);

            var response = await collection.Find(filter).FirstOrDefaultAsync();

            return response;
        }
        /// <summary>
        /// Inserts the response and returns true. A failed insert throws instead of returning
        /// false.
        /// </summary>
        public async Task<bool> SaveCampaignSurveyFormResponse(CampaignSurveyFormResponse campaignSurveyFormResponse)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<CampaignSurveyFormResponse>(
                 string.Concat(typeof(CampaignSurveyFormResponse).Name, "s"));

            await collection.InsertOneAsync(campaignSurveyFormResponse);

            return true;
        }

        /// <summary>
        /// Counts latest-event-log documents whose CampaignId is in the list. The field is named by
        /// string, not by expression. An empty list matches nothing and gives 0.
        /// </summary>
        public async Task<long> GetTotalSurveySentByArcCampaignIds(List<string> campaignIds)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcCampaignLatestEventLog>(
                 string.Concat(typeof(ArcCampaignLatestEventLog).Name, "s"));

            var filter = Builders<ArcCampaignLatestEventLog>.Filter.In("CampaignId", campaignIds);

            var response = await collection.CountDocumentsAsync(filter);

            return response;
        }

        /// <summary>
        /// Counts every stored response for one survey form, across all campaigns and leads.
        /// </summary>
        public async Task<long> GetTotalResponsesRecordedBySurveyFormId(string surveyFormId)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<CampaignSurveyFormResponse>(
                 string.Concat(typeof(CampaignSurveyFormResponse).Name, "s"));

            var filter = Builders<CampaignSurveyFormResponse>.Filter.Eq(x => x.CampaignSurveyFormId, surveyFormId);

            var response = await collection.CountDocumentsAsync(filter);

            return response;
        }

        /// <summary>
        /// Loads a single response by its ItemId, or null.
        /// </summary>
        public async Task<CampaignSurveyFormResponse> GetCampaignSurveyFormResponseById(string campaignSurveyFormResponseId)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<CampaignSurveyFormResponse>(
                 string.Concat(typeof(CampaignSurveyFormResponse).Name, "s"));

            var filter = Builders<CampaignSurveyFormResponse>.Filter.Eq(x => x.ItemId, campaignSurveyFormResponseId);

            var response = await collection.Find(filter).FirstOrDefaultAsync();

            return response;
        }

        /// <summary>
        /// Replaces the form's entire OptionResponses value. Because of the upsert, a missing form
        /// id creates a new document holding only ItemId and OptionResponses.
        /// </summary>
        public async Task<bool> UpdateCampaignSurveyFormOptionResponses(CampaignSurveyForm campaignSurveyForm)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<CampaignSurveyForm>(
                string.Concat(typeof(CampaignSurveyForm).Name, "s"));

            var filter = Builders<CampaignSurveyForm>.Filter.Eq(x => x.ItemId, campaignSurveyForm.ItemId);
            var update = Builders<CampaignSurveyForm>.Update.Set(x => x.OptionResponses, campaignSurveyForm.OptionResponses);
            var options = new UpdateOptions { IsUpsert = true };

            var result =
            await collection.UpdateOneAsync(filter, update, options);

            return result.IsAcknowledged;
        }

        /// <summary>
        /// Returns one page of the organization's survey responses whose lead's first or last name
        /// contains SearchKey, enriched with those names, plus the full count of matches.
        /// </summary>
        public async Task<(IEnumerable<CampaignSurveySubmissionResponseData>, long totalCount)> GetCampaignSurveyFormResponses(GetCampaignSurveySubmissionsCommand command)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<CampaignSurveyFormResponse>(
                 string.Concat(typeof(CampaignSurveyFormResponse).Name, "s"));
            var filter = Builders<CampaignSurveyFormResponse>.Filter.Eq(x => x.OrganizationId, _securityContextProvider.GetSecurityContext().OrganizationId);

            if (!string.IsNullOrWhiteSpace(command.Filter))
            {
                filter &= command.Filter;
            }

            // The lookup joins the ArcLeads collection where the lead's _id equals the response's
            // LeadId, putting the matches into a "Leads" array. The next match drops responses
            // with no joined lead. It keeps a response only if at least one joined lead's
            // FirstName or LastName contains SearchKey, compared case-insensitively.
            var matches = collection.Aggregate()
            .Match(filter)
            .Lookup<ArcLead, dynamic>(string.Concat(typeof(ArcLead).Name, "s"), "LeadId", "_id", "Leads")
            .Match(Builders<dynamic>.Filter.Nin<object>("Leads", new object[] { null, new object[] { } }) &
                   Builders<dynamic>.Filter.ElemMatch<dynamic>("Leads",
                       Builders<dynamic>.Filter.Or(
                            Builders<dynamic>.Filter.Regex("FirstName", new BsonRegularExpression(Regex.Escape(command.SearchKey), "i")),
                            Builders<dynamic>.Filter.Regex("LastName", new BsonRegularExpression(Regex.Escape(command.SearchKey), "i"))
                       )
                   )
               );
            // Skip and limit are appended to a separate pipeline, so matches stays unpaged and can
            // be reused for the total count. Paging is zero-based, as in the other list methods.
            var pipeline = matches
            .Skip((long)(command.PageNumber * command.PageSize))
            .Limit((long)command.PageSize);
            // Documents come back as dynamic, and the projection takes the names from the first
            // joined lead. The Count guard falls back to empty strings, although the earlier match
            // already requires at least one lead.
            var surveyResponse = (await pipeline.ToListAsync()).Select(doc => new CampaignSurveySubmissionResponseData
            {
                CampaignId = doc.CampaignId,
                CampaignSurveyFormId = doc.CampaignSurveyFormId,
                LeadId = doc.LeadId,
                JsonResponseData = doc.JsonResponseData,
                FirstName = (doc.Leads.Count > 0) ? doc.Leads[0].FirstName : string.Empty,
                LastName = (doc.Leads.Count > 0) ? doc.Leads[0].LastName : string.Empty
            });
            // The count stage emits no document when nothing matches, so a null result becomes 0.
            long totalCount = (await matches.Count().FirstOrDefaultAsync())?.Count ?? 0;
            return (surveyResponse, totalCount);
        }

        /// <summary>
        /// Counts the organization's survey responses created within a date range. Both ends are
        /// inclusive, and an optional filter string is ANDed on top.
        /// </summary>
        public async Task<long> GetCampaignSurveyFormResponseCountByTimeRange(string filterQuery, DateTime fromDateTimeRange, DateTime toDateTimeRange)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<CampaignSurveyFormResponse>(
                 string.Concat(typeof(CampaignSurveyFormResponse).Name, "s"));
            var filter = Builders<CampaignSurveyFormResponse>.Filter.Eq(x => x.OrganizationId, _securityContextProvider.GetSecurityContext().OrganizationId)
                                                                 & Builders<CampaignSurveyFormResponse>.Filter.Gte(x => x.CreateDate, fromDateTimeRange)
                                                                 & Builders<CampaignSurveyFormResponse>.Filter.Lte(x => x.CreateDate, toDateTimeRange);

            if (!string.IsNullOrWhiteSpace(filterQuery))
            {
                filter &= filterQuery;
            }

            var campaignSurveyFormResponseCount = await collection.CountDocumentsAsync(filter);

            return campaignSurveyFormResponseCount;
        }
        /// <summary>
        /// Reads the campaign config for an organization, using the current one when the id is
        /// empty. Only the first matching document is returned, or null if there is none.
        /// </summary>
        public async Task<ArcCampaignConfig> GetCampaignConfig(string organizationId)
        {
            if (string.IsNullOrEmpty(organizationId))
            {
                organizationId = _securityContextProvider.GetSecurityContext().OrganizationId;
            }
            var filter = Builders<ArcCampaignConfig>.Filter.Eq(x => x.OrganizationId, organizationId);

            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcCampaignConfig>(
                 string.Concat(typeof(ArcCampaignConfig).Name, "s"));

            var campaignConfig = await collection.Find(filter).FirstOrDefaultAsync();

            return campaignConfig;
        }

        /// <summary>
        /// Replaces the whole PlaceHolders dictionary rather than merging keys. There is no upsert,
        /// so if the organization has no config nothing is written, yet the result is still
        /// acknowledged.
        /// </summary>
        public async Task<bool> SetPlaceHoldersOfCampaignConfig(string organizationId, Dictionary<string, string> placeholders)
        {
            if (string.IsNullOrEmpty(organizationId))
            {
                organizationId = _securityContextProvider.GetSecurityContext().OrganizationId;
            }
            var filter = Builders<ArcCampaignConfig>.Filter.Eq(x => x.OrganizationId, organizationId);

            var update = Builders<ArcCampaignConfig>.Update.Set(x => x.PlaceHolders, placeholders);

            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcCampaignConfig>(
                 string.Concat(typeof(ArcCampaignConfig).Name, "s"));

            var result = await collection.UpdateOneAsync(filter, update);
            return result.IsAcknowledged;
        }

        /// <summary>
        /// Counts log entries of one event type for a campaign in the current organization, up to
        /// the present moment.
        /// </summary>
        public async Task<long> GetEventCountFromArcCampaignLogs(string campaignId, string eventType, DateTime? dateTime)
        {
            var collection = _blocksMongoDbDataContextProvider.GetTenantDataContext().GetCollection<ArcCampaignLog>(
                 string.Concat(typeof(ArcCampaignLog).Name, "s"));

            var organizationId = _securityContextProvider.GetSecurityContext().OrganizationId;

            var filter = Builders<ArcCampaignLog>.Filter.Eq(x => x.OrganizationId, organizationId) &
                         Builders<ArcCampaignLog>.Filter.Eq(x => x.CampaignId, campaignId) &
                         Builders<ArcCampaignLog>.Filter.Eq(x => x.EventType, eventType) &
                         Builders<ArcCampaignLog>.Filter.Lte(x => x.CreateDate, DateTime.Now);

            // A null or MinValue dateTime means no lower bound. Otherwise only entries strictly
            // after it count. For example, passing yesterday's time counts entries from after that
            // time up to now.
            if (dateTime.HasValue && (dateTime != DateTime.MinValue))
            {
                filter &= Builders<ArcCampaignLog>.Filter.Gt(x => x.CreateDate, dateTime);
            }

            var totalEventCount = await collection.CountDocumentsAsync(filter);
            return totalEventCount;
        }
    }
}
