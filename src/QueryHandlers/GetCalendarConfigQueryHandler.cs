/*
 * Serves the calendar configuration. HandleAsync logs the query as JSON, loads the configuration
 * from the calendar repository and wraps it in a GetCalendarConfigResponse. The synchronous Handle
 * throws NotSupportedException.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dalsalix.Blocks.Business.Signature.Services.Queries;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.QueryHandlers
{
    public class GetCalendarConfigQueryHandler : IQueryHandler<GetCalendarConfigQuery, Queries.GetCalendarConfigResponse>
    {
        private readonly ILogger<GetCalendarConfigQueryHandler> _logger;
        private readonly ICalendarRepository _calendarRepository;
        public GetCalendarConfigQueryHandler(ILogger<GetCalendarConfigQueryHandler> logger, ICalendarRepository calendarRepository)
        {
            _logger = logger;
            _calendarRepository = calendarRepository;
        }
        public Queries.GetCalendarConfigResponse Handle(GetCalendarConfigQuery command)
        {
            throw new NotSupportedException();
        }
        public async Task<Queries.GetCalendarConfigResponse> HandleAsync(GetCalendarConfigQuery command)
        {
            _logger.LogInformation(
              $"{System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName} - {System.Reflection.MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Command - {JsonConvert.SerializeObject(command)}",
              Array.Empty<object>());
            // The query's ItemId appears only in the log above. The repository call takes no
            // arguments, so every query reads from the same source. A null from the repository
            // passes unchanged into the response.
            var config = await _calendarRepository.GetCalendarConfiguration();
            return new Queries.GetCalendarConfigResponse { ArcCalendarConfig= config };
        }
    }
}
