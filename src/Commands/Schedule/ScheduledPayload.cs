/*
 * Date window and paging for GetTasksWithinDateRange, which matches tasks by EndDate between
 * StartDate and EndDate, then applies Skip and Limit.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands.Schedule
{
    public class ScheduledPayload
    {
        public int Limit { get; set; }
        public int Skip { get; set; }
        [Required] public DateTime StartDate { get; set; }
        [Required] public DateTime EndDate { get; set; }
    }
}
