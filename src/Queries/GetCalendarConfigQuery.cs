/*
 * Request and response pair for the calendar configuration query; the response wraps a single
 * ArcCalendarConfig.
 */
using Dalsalix.Arc.Entities.ArcCalendar;

namespace Dalsalix.Blocks.Business.Signature.Services.Queries
{
    public class GetCalendarConfigQuery
    {
        public string ItemId { get; set; }
    }
    public class GetCalendarConfigResponse
    {
        public ArcCalendarConfig ArcCalendarConfig { get; set; }
    }
}
