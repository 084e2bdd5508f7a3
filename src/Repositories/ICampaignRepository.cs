/*
 * Declares asynchronous access to A/B test campaigns, email templates, campaign survey forms and
 * their responses, custom event counts and per-organization campaign configuration. Paged queries
 * return a tuple of items and a long total count, so a caller receives one page and the overall
 * size in a single call. Several members take optional organization ids that default to null.
 */
using Dalsalix.Ecap.Campaign.Service.Entity;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.MailService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.UltimateCampaign;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Campaign;
using Dalsalix.Arc.Entities.ArcCampaign;

namespace Dalsalix.Blocks.Business.Signature.Services.Repositories
{
    public interface ICampaignRepository
    {
        /// <summary>
        /// The tuple pairs one page of campaigns with totalCount, which the caller can use to work
        /// out the number of pages.
        /// </summary>
        Task<(IEnumerable<ABTestCampaign> ABTestCampaigns, long totalCount)> GetABTestCampaigns(GetABTestCampaignsCommand command);
        /// <summary>
        /// organizationId defaults to null, so callers that omit it do not pass an organization
        /// scope.
        /// </summary>
        Task<ABTestCampaign> GetABTestCampaign(string itemId, string organizationId = null);
        Task<EmailTemplate> GetEmailTemplate(string itemId);
        Task<bool> InsertEmailTemplate(EmailTemplate payload);
        /// <summary>
        /// WinningCampaignId and OrganizationId are optional and default to null, so a call can set
        /// the A and B ids without naming a winner.
        /// </summary>
        Task<bool> UpdateABTestCampaignIds(string ABTestCampaignId, string ACampaignId, string BCampaignId, string WinningCampaignId = null, string OrganizationId = null);
        Task<bool> UpdateStatusOfABTestCampaign(string ABTestCampaignId, string Status);
        /// <summary>
        /// EventType is a plain string, so the caller must pass a value the implementation
        /// recognises.
        /// </summary>
        Task<ArcCampaign> GetWinningCampaign(string ACampaignId, string BCampaignId, string EventType, string OrganizationId);
        Task<(IEnumerable<CampaignSurveyForm> campaignSurveyForms, long totalCount)> GetCampaignSurveyForms(GetCampaignSurveysCommand command);
        Task<IEnumerable<CampaignCustomEventCount>> GetCampaignCustomEventsCount(GetCampaignCustomEventsCountCommand command);
        Task<CampaignSurveyForm> GetCampaignSurveyForm(string campaignSurveyFormId);
        Task<ArcCampaign> GetArcCampaign(string campaignId);
        Task<ArcLeadAndTimeLine> GetArcLeadAndTimeLine(string leadId);
        Task<CampaignSurveyFormResponse> GetCampaignSurveyFormResponse(CampaignSurveySubmissionCommand command);
        Task<bool> SaveCampaignSurveyFormResponse(CampaignSurveyFormResponse campaignSurveyFormResponse);
        Task<long> GetTotalSurveySentByArcCampaignIds(List<string> campaignIds);
        Task<long> GetTotalResponsesRecordedBySurveyFormId(string surveyFormId);
        Task<CampaignSurveyFormResponse> GetCampaignSurveyFormResponseById(string campaignSurveyFormResponseId);
        Task<bool> UpdateCampaignSurveyFormOptionResponses(CampaignSurveyForm campaignSurveyForm);
        /// <summary>
        /// Only the second tuple element is named; callers reach the first, the page of
        /// submissions, as Item1 or by deconstruction.
        /// </summary>
        Task<(IEnumerable<CampaignSurveySubmissionResponseData>, long totalCount)> GetCampaignSurveyFormResponses(GetCampaignSurveySubmissionsCommand command);
        /// <summary>
        /// The filter arrives as a raw query string, with the time range passed separately as two
        /// DateTime bounds.
        /// </summary>
        Task<long> GetCampaignSurveyFormResponseCountByTimeRange(string filterQuery, DateTime fromDateTimeRange, DateTime toDateTimeRange);

        Task<ArcCampaignConfig> GetCampaignConfig(string organizationId);
        Task<bool> SetPlaceHoldersOfCampaignConfig(string organizationId, Dictionary<string, string> placeholders);
        /// <summary>
        /// The DateTime is nullable, so callers may pass null when they give no time.
        /// </summary>
        Task<long> GetEventCountFromArcCampaignLogs(string campaignId, string eventType, DateTime? dateTime);

    }

}
