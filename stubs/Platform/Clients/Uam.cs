// Stand-in for the maker's user access management client library (DalsalixBlocks.Uam): written from the callers in src/.
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Uam.Commands;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace DalsalixBlocks.Uam.Commands
{
    public enum RegisteredBy
    {
        portal,
        UserSelfService
    }

    public class CreateUserCommand
    {
        public string ItemId { get; set; }
        public string TenantId { get; set; }
        public string SiteId { get; set; }
        public DateTime CreateDate { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string Salutation { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string PhoneNumber { get; set; }
        public string CountryCode { get; set; }
        public string Language { get; set; }
        public string[] Roles { get; set; }
        public string[] Tags { get; set; }
        public bool TwoFactorEnabled { get; set; }
        public bool PersonaEnabled { get; set; }
        public string Password { get; set; }
        public string DefaultPassword { get; set; }
        public string MailPurpose { get; set; }
        public string HostDomain { get; set; }
        public RegisteredBy RegisteredBy { get; set; }
        public Dictionary<string, object> PersonInfo { get; set; }
    }

    public class UpdateUserCommand
    {
        public string UserId { get; set; }
        public string Email { get; set; }
        public string Salutation { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
        public string Language { get; set; }
        public string[] Roles { get; set; }
    }

    public class RecoverAccountCommand
    {
        public string Email { get; set; }
    }

    public class ResendActivationEmailCommand
    {
        public string UserId { get; set; }
    }

    public class SaveFeatureCommand
    {
        public string RoleName { get; set; }
        public IEnumerable<string> NewFeatureIds { get; set; }
        public IEnumerable<string> FeatureIdsToBeRemoved { get; set; }
    }
}

// src/ imports the namespaces below but uses none of their types; each holds one internal marker so that the import resolves.
namespace DalsalixBlocks.Uam.Commands.Organizations.v1.Commands { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Uam.Commands.Organizations.v1.Commands.OrganizationPriviligaeModel { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Uam.Commands.Extensions.v1.Commands { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Uam.Commands.Companies.v1.Commands { internal static class NamespaceMarker { } }

namespace DalsalixBlocks.Uam.Driver
{
    public interface IUamServiceClient
    {
        Task<CommandResponse> RecoverAccount(RecoverAccountCommand command);
        Task<CommandResponse> SaveFeature(SaveFeatureCommand command, string accessToken);
    }

    /// <summary>
    /// Plain stand-in for the user access management service: logs what it would send and answers
    /// with an empty (successful) command response.
    /// </summary>
    public class UamServiceClient : IUamServiceClient
    {
        private readonly ILogger<UamServiceClient> _logger;

        public UamServiceClient(ILogger<UamServiceClient> logger)
        {
            _logger = logger;
        }

        public Task<CommandResponse> RecoverAccount(RecoverAccountCommand command)
        {
            _logger.LogInformation("UAM RecoverAccount: {Command}", JsonConvert.SerializeObject(command));
            return Task.FromResult(new CommandResponse());
        }

        public Task<CommandResponse> SaveFeature(SaveFeatureCommand command, string accessToken)
        {
            _logger.LogInformation("UAM SaveFeature: {Command}", JsonConvert.SerializeObject(command));
            return Task.FromResult(new CommandResponse());
        }
    }
}
