// Stand-in for the maker's URL shortener client library (DalsalixBlocks.URLShortener): written from the callers in src/.
using System.Net;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.URLShortener.Commands;
using Microsoft.Extensions.Logging;

namespace DalsalixBlocks.URLShortener.Commands
{
    public class CreateShortUrlCommand
    {
        /// <summary>
        /// The short id; callers build the short URL as "{shortener uri}/{ItemId}".
        /// </summary>
        public string ItemId { get; set; }
        public string Uri { get; set; }
        public string UriOnForbidden { get; set; }
    }
}

namespace DalsalixBlocks.URLShortener.Driver
{
    public interface IUrlShortenerClient
    {
        Task<CommandResponse> CreateShortUrl(IEnumerable<CreateShortUrlCommand> commands, string accessToken = null);
    }

    /// <summary>
    /// Plain stand-in for the URL shortener: logs each short id with its long URL.
    /// </summary>
    public class UrlShortenerClient : IUrlShortenerClient
    {
        private readonly ILogger<UrlShortenerClient> _logger;

        public UrlShortenerClient(ILogger<UrlShortenerClient> logger)
        {
            _logger = logger;
        }

        public Task<CommandResponse> CreateShortUrl(IEnumerable<CreateShortUrlCommand> commands, string accessToken = null)
        {
            foreach (var command in commands)
            {
                command.ItemId ??= Guid.NewGuid().ToString();
                _logger.LogInformation("UrlShortener: {ShortId} -> {Uri}", command.ItemId, command.Uri);
            }
            return Task.FromResult(new CommandResponse { HttpStatusCode = HttpStatusCode.OK });
        }
    }
}
