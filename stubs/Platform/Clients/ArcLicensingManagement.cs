// Stand-in for the maker's licensing management contracts library (Arc.Licensing.Management): written from the callers in src/.
using MongoDB.Bson.Serialization.Attributes;

namespace Arc.Licensing.Management.Contracts
{
    /// <summary>
    /// One organization's licence record for a feature; stored in the tenant database as "ArcFeatureLicensings".
    /// </summary>
    [BsonIgnoreExtraElements]
    public class ArcFeatureLicensing
    {
        [BsonId]
        public string ItemId { get; set; }
        public string AppName { get; set; }
        public string FeatureId { get; set; }
        public string OrganizationId { get; set; }
        public List<string> AllowedRoleIds { get; set; }
        public List<string> AllowedUserIds { get; set; }
        public bool RolePermissionRequired { get; set; }
        public bool UserPermissionRequired { get; set; }
        public bool CanOverUse { get; set; }
        public bool HasExpiryDate { get; set; }
        public DateTime ExpiryDate { get; set; }
        public bool IsLicensed { get; set; }
        public bool IsLimitEnable { get; set; }
        public int OverUseLimit { get; set; }
        public int Usage { get; set; }
        public int UsageLimit { get; set; }
        public bool IsLicensingEnable { get; set; }
    }

    public class GetLicensingSpecificationsCommand
    {
        public List<string> FeatureIds { get; set; }
        public string OrganizationId { get; set; }
    }

    public class GetLicensingSpecificationResponse
    {
        public string ItemId { get; set; }
        public string FeatureId { get; set; }
        public string OrganizationId { get; set; }
        public DateTime ExpiryDate { get; set; }
        public int Usage { get; set; }
        public int UsageLimit { get; set; }
        public bool IsLicensingEnable { get; set; }
    }

    public class UpdateLicensingSpecificationCommand
    {
        public ArcFeatureLicensing ArcFeatureLicensing { get; set; }
    }
}

// src/ imports the namespaces below but uses none of their types; each holds one internal marker so that the import resolves.
namespace Arc.Licensing.Management.Contracts.Enums { internal static class NamespaceMarker { } }
namespace Arc.Licensing.Management.Contracts.Requests { internal static class NamespaceMarker { } }
namespace Arc.Licensing.Management.Contracts.Responses { internal static class NamespaceMarker { } }
namespace Arc.Licensing.Management.Consumers { internal static class NamespaceMarker { } }
namespace Arc.Licensing.Management.Common { internal static class NamespaceMarker { } }
namespace Arc.Licensing.Management.Extensions { internal static class NamespaceMarker { } }
