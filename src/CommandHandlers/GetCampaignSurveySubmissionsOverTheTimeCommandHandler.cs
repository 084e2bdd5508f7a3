/*
 * Builds a time series of survey response counts for a filter between two dates. After validation,
 * ChartView picks the bucket size: "Day" gives one-day buckets, "Week" gives seven-day buckets,
 * and any other value gives calendar months. Each helper walks the range, computes each bucket's
 * start and end, and awaits one repository count per bucket in turn. The number of queries
 * therefore grows with the length of the range and shrinks with the bucket size.
 */
using FluentValidation;
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.CommandHandlers
{
    public class GetCampaignSurveySubmissionsOverTheTimeCommandHandler : ICommandHandler<GetCampaignSurveySubmissionsOverTheTimeCommand, GetCampaignSurveySubmissionsOverTheTimeResponse>
    {
        private readonly Microsoft.Extensions.Logging.ILogger<GetCampaignSurveySubmissionsOverTheTimeCommandHandler> _logger;
        private readonly ICampaignRepository _campaignRepository;
        private readonly GetCampaignSurveySubmissionsOverTheTimeValidator _validator;

        public GetCampaignSurveySubmissionsOverTheTimeCommandHandler(Microsoft.Extensions.Logging.ILogger<GetCampaignSurveySubmissionsOverTheTimeCommandHandler> logger,
            ICampaignRepository campaignRepository, GetCampaignSurveySubmissionsOverTheTimeValidator validator)
        {
            _logger = logger;
            _campaignRepository = campaignRepository;
            _validator = validator;
        }

        public async Task<GetCampaignSurveySubmissionsOverTheTimeResponse> HandleAsync(GetCampaignSurveySubmissionsOverTheTimeCommand command)
        {
            _logger.LogInformation("{DeclaringTypeFullName} - {CurrentMethodName} - Time {DateTimeNow} -For Command - {Command}",
                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, DateTime.Now, JsonConvert.SerializeObject(command));
            var validationResult = _validator.Validate(command);
            if (!validationResult.IsValid)
            {
                return new GetCampaignSurveySubmissionsOverTheTimeResponse { Errors = validationResult };
            }
            _logger.LogInformation("Validated - {validationResult}", JsonConvert.SerializeObject(validationResult));

            List<CampaignSurveySubmissionsOverTheTimeData> responseData;
            // The comparison is exact and case-sensitive, so a value such as "day" or "week" falls
            // through to the monthly view.
            if (command.ChartView == "Day")
            {
                responseData = await GetCampaignSurveyFormResponsesByTimeRange(command.Filter, command.FromDateTime, command.ToDateTime, 1);
            }
            else if (command.ChartView == "Week")
            {
                responseData = await GetCampaignSurveyFormResponsesByTimeRange(command.Filter, command.FromDateTime, command.ToDateTime, 7);
            }
            else
            {
                responseData = await GetCampaignSurveyFormResponsesByMonth(command.Filter, command.FromDateTime, command.ToDateTime);
            }

            return new GetCampaignSurveySubmissionsOverTheTimeResponse
            {
                Data = responseData
            };
        }

        /// <summary>
        /// Produces buckets of increment days starting at fromDateTime. The first bucket keeps
        /// fromDateTime's time of day. Later buckets start at midnight because the loop steps from
        /// date.Date. Example with increment 7 and a start of day D at 10:00: the first bucket is D
        /// 10:00 to D+6 23:59:59.999, and the next starts at D+7 00:00.
        /// </summary>
        private async Task<List<CampaignSurveySubmissionsOverTheTimeData>> GetCampaignSurveyFormResponsesByTimeRange(string filterQuery, DateTime fromDateTime, DateTime toDateTime, int increment)
        {
            var campaignSurveySubmissionsOverTheTimeData = new List<CampaignSurveySubmissionsOverTheTimeData>();

            // The loop runs while a bucket's start is on or before toDateTime. The last bucket's
            // end is not clamped, so it can extend past toDateTime. If fromDateTime is after
            // toDateTime, the list is empty.
            for (var date = fromDateTime; date <= toDateTime; date = date.Date.AddDays(increment))
            {
                var fromDate = date;
                // The end is 23:59:59.999 on the start day, moved forward increment - 1 days.
                // Increment 1 gives the same day, and increment 7 gives six days later.
                var toDate = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59, 999).AddDays(increment - 1);

                campaignSurveySubmissionsOverTheTimeData.Add(new CampaignSurveySubmissionsOverTheTimeData
                {
                    FromDateTime = fromDate,
                    ToDateTime = toDate,
                    Count = await _campaignRepository.GetCampaignSurveyFormResponseCountByTimeRange(filterQuery, fromDate, toDate)
                });
            }

            return campaignSurveySubmissionsOverTheTimeData;
        }

        /// <summary>
        /// Produces one bucket per calendar month covering every month touched by the range, from
        /// the first instant of the start month to the last millisecond of the end month.
        /// </summary>
        private async Task<List<CampaignSurveySubmissionsOverTheTimeData>> GetCampaignSurveyFormResponsesByMonth(string filterQuery, DateTime fromDateTime, DateTime toDateTime)
        {
            var campaignSurveySubmissionsOverTheTimeData = new List<CampaignSurveySubmissionsOverTheTimeData>();

            // Snaps the start to midnight on the first of its month, so the first bucket covers
            // the whole month, not just the days after fromDateTime.
            fromDateTime = new DateTime(fromDateTime.Year, fromDateTime.Month, 1, 0, 0, 0, 0);
            // Moves the end to the last day of its month at 23:59:59.999. The calculation takes
            // the 1st at that time, adds one month, then steps back one day. Example: for a 30-day
            // month, the 1st becomes the 1st of the next month, then the 30th. This also handles
            // 28-, 29- and 31-day months.
            toDateTime = new DateTime(toDateTime.Year, toDateTime.Month, 1, 23, 59, 59, 999).AddMonths(1).AddDays(-1);

            // Stepping by AddMonths(1) from the 1st keeps every bucket start on the 1st of a
            // month.
            for (var date = fromDateTime; date <= toDateTime; date = date.AddMonths(1))
            {
                var fromDate = date;
                // Because date.Day is always 1 here, this gives the last day of the bucket's
                // month, using the same one-month-minus-one-day calculation as the range end.
                var toDate = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59, 999).AddMonths(1).AddDays(-1);

                campaignSurveySubmissionsOverTheTimeData.Add(new CampaignSurveySubmissionsOverTheTimeData
                {
                    FromDateTime = fromDate,
                    ToDateTime = toDate,
                    Count = await _campaignRepository.GetCampaignSurveyFormResponseCountByTimeRange(filterQuery, fromDate, toDate)
                });
            }

            return campaignSurveySubmissionsOverTheTimeData;
        }
    }
}
