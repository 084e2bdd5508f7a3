// Stand-in for the maker's two-factor authentication library (DalsalixBlocks.TwoFactorAuthentication): written from the callers in src/.
using DalsalixBlocks.TwoFactorAuthentication.Contracts;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace DalsalixBlocks.TwoFactorAuthentication.Contracts
{
    public class Verify2FactorAuthenticationCodeQuery
    {
        public string TwoFactorId { get; set; }
        public string TwoFactorCode { get; set; }
    }

    public class Verify2FactorAuthenticationCodeResponse
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
    }

    public interface ITwoFactorAuthenticationService
    {
        Task<Verify2FactorAuthenticationCodeResponse> Verify2FactorAuthenticationCodeAsync(Verify2FactorAuthenticationCodeQuery query);
    }
}

namespace DalsalixBlocks.TwoFactorAuthentication.Driver
{
    /// <summary>
    /// Plain stand-in for the two-factor service. It sends no codes, so no code can be valid and
    /// every verification fails.
    /// </summary>
    public class TwoFactorAuthenticationService : ITwoFactorAuthenticationService
    {
        private readonly ILogger<TwoFactorAuthenticationService> _logger;

        public TwoFactorAuthenticationService(ILogger<TwoFactorAuthenticationService> logger)
        {
            _logger = logger;
        }

        public Task<Verify2FactorAuthenticationCodeResponse> Verify2FactorAuthenticationCodeAsync(Verify2FactorAuthenticationCodeQuery query)
        {
            _logger.LogInformation("TwoFactor verify for {TwoFactorId}: no code was sent, refused", query?.TwoFactorId);
            return Task.FromResult(new Verify2FactorAuthenticationCodeResponse { Success = false, ErrorMessage = "Invalid two-factor code" });
        }
    }

    public static class TwoFactorAuthenticationServiceCollectionExtensions
    {
        public static IServiceCollection AddTwoFactorAuthenticationService(this IServiceCollection serviceCollection)
        {
            return serviceCollection.AddSingleton<ITwoFactorAuthenticationService, TwoFactorAuthenticationService>();
        }
    }
}
