/*
 * Turns a stored external campaign request into a scheduled ArcCampaign, then creates and sends
 * it. HandleAsync loads the request by ItemId. ProcessCampaign builds the campaign, its schedule
 * and one filter per segment. SaveEmailTemplates stores an email template for each filter, and
 * ProcessCampaignMediaDetails pairs each filter with its template before CampaignService creates
 * the campaign and SendCampaign triggers sending. Segment filters are Mongo-style query strings
 * built by reflecting over ArcCampaignSegment properties. Each filter gets a freshly generated
 * TemplateId that becomes the saved template's ItemId, which is how the later steps match
 * templates back to filters.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MongoDB.Bson;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.DomainServices.Campaign;
using Dalsalix.Blocks.Business.Signature.Services.Entities;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.MailService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.UltimateCampaign;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    /// <summary>
    /// Returns true only when a campaign was built, had at least one usable email template, was
    /// created, and was sent.
    /// </summary>
    public class ArcCampaignExternalRequestCommandHandler : ICommandHandler<ArcCampaignExternalRequestCommand, bool>
    {
        private readonly ILogger<ArcCampaignExternalRequestCommandHandler> _logger;
        private readonly IExternalRepository _repo;
        private readonly ISecurityContextProvider _securityContextProvider;
        private readonly HttpHelperService _httpHelperService;
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Used twice in a run: to create the campaign and to obtain the access token for the send
        /// request.
        /// </summary>
        private readonly CampaignService _campaignService;
        public ArcCampaignExternalRequestCommandHandler(ILogger<ArcCampaignExternalRequestCommandHandler> logger,
            IExternalRepository repo,
            ISecurityContextProvider securityContextProvider,
            HttpHelperService httpHelperService,
            IConfiguration configuration,
            CampaignService campaignService)
        {
            _logger = logger;
            _repo = repo;
            _securityContextProvider = securityContextProvider;
            _httpHelperService = httpHelperService;
            _configuration = configuration;
            _campaignService = campaignService;
        }

        /// <summary>
        /// Throws for every command; all the work is done by HandleAsync.
        /// </summary>
        public bool Handle(ArcCampaignExternalRequestCommand command)
        {
            throw new NotSupportedException();
        }

        public async Task<bool> HandleAsync(ArcCampaignExternalRequestCommand command)
        {
            // Logs the full command as JSON, with the declaring type and method name taken by
            // reflection.
            _logger.LogInformation("{DeclaringTypeFullName} - {CurrentMethodName} - Time {DateTimeNow} -For Command - {Command}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, DateTime.Now, JsonConvert.SerializeObject(command));

            var campaignExternalRequest = await _repo.GetArcCampaignExternalRequest(command.ItemId);

            // Must run before SaveEmailTemplates, because the templates are derived from the
            // Filters this step puts on the campaign.
            var campaign = ProcessCampaign(campaignExternalRequest);

            var emailTemplates = await SaveEmailTemplates(campaign, campaignExternalRequest);
            _logger.LogInformation($"Result of Saving Email Templates -- {emailTemplates != null && emailTemplates.Count() > 0}");
            // An empty list means no segment had a template body, either supplied or fetched, so
            // nothing is created or sent.
            if (emailTemplates == null || emailTemplates.Count() == 0) return false;

            campaign = ProcessCampaignMediaDetails(campaign, emailTemplates);

            // Templates were already inserted by SaveEmailTemplates, so a false result here leaves
            // them stored with no campaign.
            bool response = await _campaignService.CreateCampaign(campaign);
            _logger.LogInformation($"Result of Creating Campaign -- {response}");

            if (response)
            {
                // Only a created campaign is sent, and the send result alone decides the return
                // value.
                var sendResponse = await SendCampaign(campaign);
                _logger.LogInformation($"Result of Sending Campaign -- {sendResponse}");

                return sendResponse;
            }


            return false;
        }

        public ArcCampaign ProcessCampaign(ArcCampaignExternalRequest command)
        {
            // One context read supplies the user stamped as creator and updater and the tenant of
            // the campaign.
            SecurityContext security = _securityContextProvider.GetSecurityContext();
            var campaign = new ArcCampaign
            {
                ItemId = command.ItemId,
                CreatedBy = security.UserId,
                CreateDate = DateTime.Now,
                Language = "en-US",
                LastUpdateDate = DateTime.Now,
                LastUpdatedBy = security.UserId,
                Tags = new[] { "Is-A-ArcCampaign" },
                TenantId = security.TenantId,
                RolesAllowedToRead = new[] { "admin", "admin_" + command.OrganizationId, "user_" + command.OrganizationId },
                RolesAllowedToUpdate = new[] { "admin", "admin_" + command.OrganizationId, "user_" + command.OrganizationId },
                IsGraphQLQueryBySegmentWise = command.IsGraphQLQueryBySegmentWise,
                Type = command.Type,
                CampaignActionType = command.CampaignActionType,
                Name = command.Name,
                WorkflowInstance = command.ItemId,
                OrganizationId = command.OrganizationId,
                Status = "Published"
            };

            // Both steps mutate and return the same instance; scheduling is filled in first, then
            // segments.
            campaign = ProcessScheduleCampaign(command, campaign);
            campaign = ProcessSegments(command, campaign);

            return campaign;

        }

        private ArcCampaign ProcessScheduleCampaign(ArcCampaignExternalRequest command, ArcCampaign campaign)
        {
            var campaignDate = new CampaignScheduleDate()
            {
                Day = command.ScheduleDate.Day,
                Month = command.ScheduleDate.Month,
                Year = command.ScheduleDate.Year
            };
            // Converts to a 12-hour clock. Hour 14 gives 2 PM, 12 stays 12 PM, 9 stays 9 AM, and 0
            // stays 0 AM, since only hours above 12 are reduced.
            var campaignTime = new CampaignScheduleTime()
            {
                Hour = command.ScheduleDate.Hour <= 12 ? command.ScheduleDate.Hour : command.ScheduleDate.Hour - 12,
                Minute = command.ScheduleDate.Minute,
                Meridian = command.ScheduleDate.Hour > 11 ? "PM" : "AM",
                TimeZone = command.TimeZone
            };

            // The cron string uses the 24-hour ScheduleDate.Hour, not the 12-hour CronTime.Hour.
            // For 14:05 on day 3 of month 7 it reads "0 5 14 3 7 ?": seconds, minute, hour, day,
            // month, then '?'.
            campaign.ScheduleCampaign = new ArcCampaignSchedule
            {
                ScheduleDate = command.ScheduleDate,
                StartDate = command.ScheduleDate.AddMinutes(-15),
                EndDate = command.ScheduleDate.AddMinutes(15),
                CronDate = campaignDate,
                CronTime = campaignTime,
                CronExpression = "0 " + campaignTime.Minute.ToString() + " " + command.ScheduleDate.Hour.ToString() + " " + campaignDate.Day.ToString() + " " + campaignDate.Month.ToString() + " ?"
            };

            campaign.DatePublished = command.ScheduleDate;
            campaign.ScheduleTime = command.ScheduleDate;
            campaign.StartDate = campaign.ScheduleCampaign.StartDate;
            campaign.EndDate = campaign.ScheduleCampaign.EndDate;
            campaign.IsRecurringOrScheduled = true;
            campaign.ScheduledorRecurringStatus = "Scheduled";
            campaign.TimesSent = 0;
            campaign.CronExpression = campaign.ScheduleCampaign.CronExpression;
            return campaign;
        }

        /// <summary>
        /// Joins items with commas and trims the trailing one; ["a","b"] gives "a,b", and an empty
        /// list gives an empty string.
        /// </summary>
        private string FormatArrayToCommaString(List<string> array)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (string item in array)
            {
                stringBuilder.Append($"{item},");
            }
            return stringBuilder.ToString().TrimEnd(',');
        }

        public ArcCampaign ProcessSegments(ArcCampaignExternalRequest command, ArcCampaign campaign)
        {
            List<CustomerGroupFilter> filters = new List<CustomerGroupFilter>();
            StringBuilder filterQury = new StringBuilder();
            var segments = command.Segments;
            // Property list is read once per call and reused for every segment.
            List<PropertyInfo> props = typeof(ArcCampaignSegment).GetProperties().ToList();

            foreach (var segment in segments)
            {
                List<string> criteriasList = new List<string>();
                // Each filter gets new GUIDs for its own ItemId and for TemplateId. TemplateId
                // later becomes the saved EmailTemplate's ItemId, and ProcessCampaignMediaDetails
                // uses it to find that template.
                var customerGroupFilter = new CustomerGroupFilter
                {
                    ItemId = Guid.NewGuid().ToString(),
                    CampaignPublisherDetail = new CampaignPublisherDetail
                    {
                        ItemId = segment.EmailTemplateInfo.ExternalEmailTemplateId,
                        TemplateId = Guid.NewGuid().ToString()
                    }
                };

                foreach (PropertyInfo prop in props)
                {
                    object value = prop.GetValue(segment, null);

                    // EmailTemplateInfo is not a filter criterion, and null properties contribute
                    // neither a copied value nor a criterion.
                    if (prop.Name == "EmailTemplateInfo" || value is null) continue;


                    // A segment value is copied onto the filter only when CustomerGroupFilter has
                    // a public property of the same name. Otherwise it still produces a criterion.
                    var privateProp = customerGroupFilter.GetType().GetProperty(prop.Name);
                    if (privateProp != null)
                    {
                        privateProp.SetValue(customerGroupFilter, prop.GetValue(segment, null));
                    }

                    // Each non-null property yields one criterion string, so a segment with Sex
                    // and City set gives two criteria joined by a comma.
                    string criteria = GetCriteria(prop, segment);

                    criteriasList.Add(criteria);
                }

                string criteriaString = FormatArrayToCommaString(criteriasList);

                if (command.Type == "Email")
                {
                    // The per-segment query adds a required, non-empty Email (or Phone for other
                    // types), subscription and organization conditions around the segment's own
                    // criteria.
                    customerGroupFilter.SegmentationGraphQLQuery = "{'Email': { '$exists': true, '$nin': [null, ''] }, 'IsCampaignSubscribed': true, 'OrganizationId': '" + EscapeQueryValue(command.OrganizationId) + "', " + criteriaString + "}";
                }
                else
                {
                    customerGroupFilter.SegmentationGraphQLQuery = "{ 'Phone': { '$exists': true, '$nin': [null, ''] }, 'IsCampaignSubscribed': true, 'OrganizationId': '" + EscapeQueryValue(command.OrganizationId) + "', " + criteriaString + "}";
                }

                // Each segment's criteria are wrapped in braces so the campaign-wide query can OR
                // them. Two segments A and B become "{A},{B}" after the trailing comma is trimmed.
                filterQury.Append("{" + criteriaString + "},");
                filters.Add(customerGroupFilter);
            }

            campaign.Filters = filters.ToArray();
            string segmentQuery = filterQury.ToString().TrimEnd(',');
            if (command.Type == "Email")
            {
                // The campaign-wide query keeps the contact and organization conditions and
                // matches a customer satisfying any one segment through '$or'.
                campaign.CampaignPublishGraphQLQuery = "{'Email': { '$exists': true, '$nin': [null, ''] }, 'IsCampaignSubscribed': true, 'OrganizationId': '" + EscapeQueryValue(command.OrganizationId) + "', '$or': [" + segmentQuery + "]}";
            }
            else
            {
                campaign.CampaignPublishGraphQLQuery = "{ 'Phone': { '$exists': true, '$nin': [null, ''] }, 'IsCampaignSubscribed': true, 'OrganizationId': '" + EscapeQueryValue(command.OrganizationId) + "', '$or': [" + segmentQuery + "]}";
            }

            return campaign;
        }

        private string GetCriteria(PropertyInfo prop, ArcCampaignSegment segment)
        {
            List<string> propertyList = new List<string>()
            {
                "Sex",
                "AgeBeetween",
                "MonthOfBirth",
                "Country",
                "City",
                "PostalCode",
                "LanguageFilter",
                "MaritalStatus",
                "CreateDate",
                "Company",
                "MetaTags"
            };

            // Custom handling applies only to names in both lists. MonthOfBirth, MaritalStatus and
            // MetaTags are in the first list but not the second, so, like any other property, they
            // get the default $in/$nin clause keyed by their own property name.
            return (propertyList.Contains(prop.Name) && HasCustomCriteriaQuery(prop.Name)) ? GetCusomCriteriaQuery(prop.GetValue(segment, null), prop.Name) : GetDefaultCriteriaQuery(prop.GetValue(segment, null), prop.Name);
        }

        private bool HasCustomCriteriaQuery(string value)
        {
            // Names listed here must each have a case in GetCusomCriteriaQuery, or they fall
            // through it and yield an empty criterion.
            string[] criteriaQueryFieldList = new string[] { "Sex", "AgeBeetween", "CreateDate", "Country", "City", "Company", "PostalCode", "LanguageFilter" };
            return criteriaQueryFieldList.Contains(value);
        }

        /// <summary>
        /// AgeBeetween and CreateDate become date ranges; the other cases are default clauses with
        /// a remapped field path. An unmatched name returns an empty string.
        /// </summary>
        private string GetCusomCriteriaQuery(dynamic criteriaData, string criteriaType)
        {
            string criteria = "";
            switch (criteriaType)
            {
                case "Sex":
                    criteria = GetCustomGenderQuery(criteriaData);
                    break;
                case "AgeBeetween":
                    criteria = GetCustomDateQuery(criteriaData, "DateOfBirth");
                    break;
                case "CreateDate":
                    criteria = GetCustomDateQuery(criteriaData, "CreateDate");
                    break;
                case "Country":
                    criteria = GetCustomCountryQuery(criteriaData);
                    break;
                case "City":
                    criteria = GetCustomCityQuery(criteriaData);
                    break;
                case "PostalCode":
                    criteria = GetCustomPostalCodeQuery(criteriaData);
                    break;
                case "LanguageFilter":
                    criteria = GetCustomLanguageQuery(criteriaData);
                    break;
                case "Company":
                    criteria = GetCustomCompanyNameQuery(criteriaData);
                    break;
            }

            return criteria;
        }

        private string GetOparetor(dynamic criteriaData, string operatorType)
        {
            // Only a Type of exactly "IsNot" negates. "contain" then becomes $nin instead of $in,
            // and "range" becomes $lte instead of $gte.
            var isNot = criteriaData.Type != null && criteriaData.Type == "IsNot";

            switch (operatorType)
            {
                case "contain":
                    return isNot ? "$nin" : "$in";
                case "range":
                    return isNot ? "$lte" : "$gte";
                default:
                    return String.Empty;
            }

        }

        private string FormatArrayToQuoteString(dynamic value)
        {
            StringBuilder formatedString = new StringBuilder();

            // Array values become a comma-separated list of quoted, escaped items. Any other value
            // becomes one quoted item through ToString.
            if (value.GetType().IsArray && value.GetType().IsSerializable)
            {
                foreach (var item in value)
                {
                    formatedString.Append($"'{EscapeQueryValue(item.ToString())}'" + ",");
                }

                return formatedString.ToString().TrimEnd(',');
            }

            formatedString.Append($"'{EscapeQueryValue(value.ToString())}'");
            return formatedString.ToString();
        }

        private static string EscapeQueryValue(string value)
        {
            // Backslashes are doubled before quotes are escaped, so the backslash added in front
            // of a quote is not doubled again; "it's" becomes "it\'s". A null input returns null.
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        private string GetDefaultCriteriaQuery(dynamic criteriaData, string criteriaType)
        {
            var result = "";
            // For field Addresses.City, Value ["Oslo","Bergen"] and no Type, this gives
            // "'Addresses.City':{'$in': ['Oslo','Bergen']}". A Type of "IsNot" gives '$nin'
            // instead.
            result = "'" + criteriaType + "':{" + string.Format("'{0}': [{1}]", GetOparetor(criteriaData, "contain"), FormatArrayToQuoteString(criteriaData.Value)) + "}";


            return result;
        }

        /// <summary>
        /// These wrappers map a segment property to the customer field path it queries: Company to
        /// CompanyId, LanguageFilter to PreferredLanguage, PostalCode, City and Country to paths
        /// under Addresses. Sex keeps its name. All reuse the default clause.
        /// </summary>
        private string GetCustomCompanyNameQuery(dynamic criteriaData)
        {
            return GetDefaultCriteriaQuery(criteriaData, "CompanyId");
        }

        private string GetCustomLanguageQuery(dynamic criteriaData)
        {
            return GetDefaultCriteriaQuery(criteriaData, "PreferredLanguage");
        }
        private string GetCustomPostalCodeQuery(dynamic criteriaData)
        {
            return GetDefaultCriteriaQuery(criteriaData, "Addresses.PostalCode");
        }
        private string GetCustomCityQuery(dynamic criteriaData)
        {
            return GetDefaultCriteriaQuery(criteriaData, "Addresses.City");
        }
        private string GetCustomCountryQuery(dynamic criteriaData)
        {
            return GetDefaultCriteriaQuery(criteriaData, "Addresses.Country.Name");
        }

        private string GetCustomGenderQuery(dynamic criteriaData)

        {
            return GetDefaultCriteriaQuery(criteriaData, "Sex");
        }

        private string GetRoundDate(DateTime argDate)
        {
            int argYear = argDate.Year;
            int arg_month = argDate.Month;
            int argDay = argDate.Day;

            // Pads month and day to two digits and fixes the time at midnight with a Z suffix.
            // Month 7, day 3 gives "-07-03T00:00:00.000Z" after the year.
            return $"{argYear}-{(arg_month < 10 ? $"0{arg_month}" : arg_month.ToString())}" + '-' + $"{(argDay < 10 ? $"0{argDay}" : argDay.ToString())}" + "T00:00:00.000Z";
        }

        private string GetCustomDateQuery(dynamic criteriaData, string criteriaType)
        {
            var endDate = DateTime.Now;
            var startDate = DateTime.Now;

            // Min and Max are ages in years counted back from now. Min 18 and Max 30 select a
            // field between 30 and 18 years ago, each bound cut to its calendar day.
            endDate = endDate.AddYears(-criteriaData.Min);
            startDate = startDate.AddYears(-criteriaData.Max);

            return "'" + criteriaType + "':{" + $"$lte: ISODate('{GetRoundDate(endDate)}'), $gte: ISODate('{GetRoundDate(startDate)}')" + "}";
        }

        private async Task<List<EmailTemplate>> SaveEmailTemplates(ArcCampaign campaign, ArcCampaignExternalRequest command)
        {
            // Copies each filter's external template id and generated TemplateId. The template id
            // is carried into each stored template's ItemId.
            var campaignMedias = campaign.Filters.Select(x => new CampaignPublisherDetail { ItemId = x.CampaignPublisherDetail.ItemId, TemplateId = x.CampaignPublisherDetail.TemplateId });

            var emailtemplates = new List<EmailTemplate>();
            foreach (var item in campaignMedias)
            {
                // Finds the first segment with this external template id. Segments sharing an id
                // share one info object, so a body fetched for the first is reused for the next
                // without another request.
                var emailTemplateInfo = command.Segments.FirstOrDefault(x => x.EmailTemplateInfo.ExternalEmailTemplateId == item.ItemId)?.EmailTemplateInfo;

                if (string.IsNullOrEmpty(emailTemplateInfo.ExternalEmailTemplate))
                {
                    // The template is fetched from GetEmailTemplateUrl plus "/" and the external
                    // id, and the result is written back onto the segment info.
                    var req = await GetEmailTemplate(campaign.OrganizationId, command.GetEmailTemplateUrl + "/" + item.ItemId);
                    emailTemplateInfo.ExternalEmailTemplate = req;
                }

                // A filter whose body is still empty after the fetch gets no template.
                // ProcessCampaignMediaDetails then skips that filter.
                if (!string.IsNullOrEmpty(emailTemplateInfo.ExternalEmailTemplate))
                {
                    emailtemplates.Add(new EmailTemplate
                    {
                        ItemId = item.TemplateId,
                        CreateDate = DateTime.Now,
                        LastUpdateDate = DateTime.Now,
                        CreatedBy = _securityContextProvider.GetSecurityContext().UserId,
                        LastUpdatedBy = _securityContextProvider.GetSecurityContext().UserId,
                        Tags = new[] { command.Source },
                        TenantId = _securityContextProvider.GetSecurityContext().TenantId,
                        RolesAllowedToRead = new[] { "appuser" },
                        MailConfigurationId = "ffd6e5a6-211a-43d5-9af4-2bf176834907",
                        TemplateSubject = emailTemplateInfo?.Subject ?? string.Empty,
                        TemplateBody = emailTemplateInfo?.ExternalEmailTemplate ?? string.Empty,
                        Name = emailTemplateInfo?.Name ?? string.Empty,
                        OrganizationId = command.OrganizationId,
                        GeneratedBy = command.Source
                    });
                }
            }

            // All collected templates are inserted in one call before the list is returned, even
            // if it is empty.
            await _repo.InsertEmailTemplates(emailtemplates);

            return emailtemplates;
        }

        private async Task<string> GetEmailTemplate(string orgId, string url)
        {

            // The organization id is sent as the x-api-key header of the template request.
            var headers = new Dictionary<string, string>() {
                { "x-api-key", orgId }
            };

            var response = await _httpHelperService.MakeHttpRequest<string>(null, url, headers, true);

            _logger.LogInformation("Email template get -- result -- " + JsonConvert.SerializeObject(response));

            // A whitespace-only body counts as failure: the second tuple item is logged as an
            // error and an empty string is returned.
            if (!string.IsNullOrWhiteSpace(response.Item1))
                return response.Item1;

            _logger.LogError("Error -- " + JsonConvert.SerializeObject(response.Item2));


            return string.Empty;
        }

        private ArcCampaign ProcessCampaignMediaDetails(ArcCampaign campaign, List<EmailTemplate> emailTemplates)
        {
            List<CampaignMediaDetails> mediaDetails = new List<CampaignMediaDetails>();

            // In target-all mode only one media entry is made, using the campaign-wide query and
            // the first saved template. HandleAsync guarantees that list is not empty.
            if (campaign.IsCampaignTargetAll)
            {
                string mediaId = campaign.CampaignPublisherDetailForTargetAll.ItemId;


                EmailTemplate emailTemplate = emailTemplates[0];

                mediaDetails.Add(new CampaignMediaDetails
                {
                    MediaId = mediaId,
                    CampaignType = campaign.Type,
                    Entity = "ArcLeadAndTimeLines",
                    Filter = campaign.CampaignPublishGraphQLQuery,
                    Templet = emailTemplate.ItemId,
                    Subject = emailTemplate.TemplateSubject,
                    FooterRequired = false
                });


            }
            else
            {
                foreach (var filter in campaign.Filters)
                {

                    var emailTemplateInfo = filter.CampaignPublisherDetail;


                    // Matches on the TemplateId generated for the filter in ProcessSegments.
                    // Filters whose template was not saved are left out of the media details.
                    var emailTemplate = emailTemplates.Find(eTemplate => eTemplate.ItemId == emailTemplateInfo.TemplateId);
                    if (emailTemplate == null) continue;

                    mediaDetails.Add(new CampaignMediaDetails
                    {
                        MediaId = filter.ItemId,
                        CampaignType = campaign.Type,
                        Entity = "ArcLeadAndTimeLines",
                        Filter = filter.SegmentationGraphQLQuery,
                        Templet = emailTemplate.ItemId,
                        Subject = emailTemplate.TemplateSubject,
                        FooterRequired = false
                    });
                }
            }

            campaign.CampaignMediaDetails = mediaDetails;
            return campaign;
        }
        private async Task<bool> SendCampaign(ArcCampaign campaign)
        {
            // The send URL is built from the Microservice_Base_Url and CampaignService
            // configuration values plus a fixed path.
            string url = _configuration["Microservice_Base_Url"] + "/" + _configuration["CampaignService"] + "/Campaign/Campaign/SendScheduledCampaign";

            var bodyObject = new
            {
                Action = "Add",
                ItemId = campaign.ItemId
            };

            // A token is requested for each send rather than cached here.
            var token = await _campaignService.GetTheAccessToken();

            var response = await _httpHelperService.MakeHttpRequest<SendScheduledCampaignResponse>(bodyObject, token, url, null);

            _logger.LogInformation("Create Campaign -- result -- " + JsonConvert.SerializeObject(response));

            // Success needs a deserialized response whose ExecutionStatus is true. Anything else
            // logs the second tuple item and returns false.
            if (response.Item1 is not null && response.Item1.ExecutionStatus) return true;

            _logger.LogError("Error -- " + JsonConvert.SerializeObject(response.Item2));

            return false;
        }
    }
}
