/*
 * Stored single sign-on settings that link tenant and site ids with client ids, an organization
 * and a host domain. Each ClaimToRoleMap entry pairs a ValueToCheck with static and dynamic role
 * names. Claims is a string map and RequiredClaims a list of claim names, while TokenType,
 * PropertyName, Param, DefaultRoute and DefaultLanguage are plain strings.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities;

[BsonIgnoreExtraElements]
public class SsoConfiguration
{
    [BsonId] public string ItemId { get; set; }
    public string TenantId { get; set; }
    public string SiteId { get; set; }
    public string ClientTenantId { get; set; }
    public string ClientSiteId { get; set; }
    public string OrganizationId { get; set; }
    public string HostDomain { get; set; }
    public string Name { get; set; }
    public bool IsExternal { get; set; }
    public string TokenType { get; set; }
    public string PropertyName { get; set; }
    public List<ClaimToRoleMap> ClaimToRoleMap { get; set; }
    public bool IsReturnAsResponse { get; set; }
    public string Param { get; set; }
    public string DefaultRoute { get; set; }
    public Dictionary<string, string> Claims { get; set; }
    public List<string> RequiredClaims { get; set; }
    public string DefaultLanguage { get; set; }
}

public class ClaimToRoleMap
{
    public string ValueToCheck { get; set; }
    public string[] StaticRolesToAdd { get; set; }
    public string[] DynamicRolesToAdd { get; set; }
}
