/*
 * Returns the unread notification count wrapped in an UnreadNotificationCountResponse. HandleAsync
 * logs the string query as JSON and then asks the notification repository for the count. The
 * synchronous Handle throws NotSupportedException.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dalsalix.Blocks.Business.Signature.Services.DTO;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using DalsalixBlocks.Genesis.Framework.Infrastructure;

namespace Dalsalix.Blocks.Business.Signature.Services.QueryHandlers
{
    public class UnreadNotificationCountQueryHandler : IQueryHandler<string, UnreadNotificationCountResponse>
    {
        private readonly ILogger<UnreadNotificationCountQueryHandler> _logger;
        private readonly INotificationRepository _repository;

        public UnreadNotificationCountQueryHandler(ILogger<UnreadNotificationCountQueryHandler> logger,
            INotificationRepository repository)
        {
            _logger = logger;
            _repository = repository;
        }

        public UnreadNotificationCountResponse Handle(string query)
        {
            throw new NotSupportedException();
        }

        public async Task<UnreadNotificationCountResponse> HandleAsync(string query)
        {
            _logger.LogInformation(
                $"{System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName} - {System.Reflection.MethodBase.GetCurrentMethod().Name} - Time {DateTime.Now} -For Query - {JsonConvert.SerializeObject(query)}",
                Array.Empty<object>());

            // The query string is used only for logging. The repository call takes no arguments,
            // so any scoping of the count is decided inside the repository.
            var result = await _repository.GetUnreadNotificationCount();
            return new UnreadNotificationCountResponse
            {
                TotalCount = result
            };
        }
    }
}
