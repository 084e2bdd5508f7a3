// Stand-in for the maker's licensing client library (DalsalixBlocks.Licensing): written from the callers in src/.
using Arc.Licensing.Management.Contracts;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Licensing.Management.Driver;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace DalsalixBlocks.Licensing.Management.Driver
{
    public interface ILicensingServiceClient
    {
        Task<List<GetLicensingSpecificationResponse>> GetLicensingSpecifications(GetLicensingSpecificationsCommand command, string accessToken);
        Task<bool> UpdateLicensingSpecification(UpdateLicensingSpecificationCommand command, SecurityContext securityContext, string accessToken);
    }
}

namespace DalsalixBlocks.Licensing.Service.Driver
{
    /// <summary>
    /// Licence server stand-in: there is no licence server, so it always refuses. No licence is
    /// found for any feature and no licence change is accepted.
    /// </summary>
    public class ArcLicensingServiceClient : ILicensingServiceClient
    {
        private readonly ILogger<ArcLicensingServiceClient> _logger;

        public ArcLicensingServiceClient(ILogger<ArcLicensingServiceClient> logger)
        {
            _logger = logger;
        }

        public Task<List<GetLicensingSpecificationResponse>> GetLicensingSpecifications(GetLicensingSpecificationsCommand command, string accessToken)
        {
            _logger.LogWarning("Licensing: no licence server, no licence for features {FeatureIds} of organization {OrganizationId}",
                string.Join(",", command?.FeatureIds ?? new List<string>()), command?.OrganizationId);
            return Task.FromResult(new List<GetLicensingSpecificationResponse>());
        }

        public Task<bool> UpdateLicensingSpecification(UpdateLicensingSpecificationCommand command, SecurityContext securityContext, string accessToken)
        {
            _logger.LogWarning("Licensing: no licence server, licence update for feature {FeatureId} refused",
                command?.ArcFeatureLicensing?.FeatureId);
            return Task.FromResult(false);
        }
    }

    public static class LicensingServiceCollectionExtensions
    {
        public static IServiceCollection UseLicensing(this IServiceCollection serviceCollection)
        {
            serviceCollection.TryAddSingleton<ILicensingServiceClient, ArcLicensingServiceClient>();
            return serviceCollection;
        }
    }
}

// src/ imports the namespaces below but uses none of their types; each holds one internal marker so that the import resolves.
namespace DalsalixBlocks.Licensing.Management.Driver.Interfaces { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Licensing.Service.Entities { internal static class NamespaceMarker { } }
