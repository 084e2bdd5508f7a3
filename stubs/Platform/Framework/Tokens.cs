// Stand-in for the maker's framework library (DalsalixBlocks.Genesis.Framework): sign-in pieces that build an unsigned token, written from the callers in src/.
using System.Text;
using Newtonsoft.Json;

namespace DalsalixBlocks.Genesis.Framework.Infrastructure;

public class TokenInfo
{
    public string AccessToken { get; set; }
    public string DisplayName { get; set; }
    public string Email { get; set; }
    public string Language { get; set; }
    public TimeSpan LifeSpan { get; set; } = TimeSpan.FromHours(1);
    public string Origin { get; set; }
    public IEnumerable<string> Roles { get; set; } = Array.Empty<string>();
    public string PhoneNumber { get; set; }
    public string SessionId { get; set; }
    public string SiteId { get; set; }
    public string SiteName { get; set; }
    public string TenantId { get; set; }
    public string UserId { get; set; }
    public string UserName { get; set; }
    public string OrganizationId { get; set; }

    public static TokenInfo CreateForUser(string tenantId, string userId, IEnumerable<string> roles, string organizationId = null)
        => new() { TenantId = tenantId, UserId = userId, Roles = roles, OrganizationId = organizationId };
}

/// <summary>Builds unsigned JWTs ("alg":"none"); claim types are the SecurityContext property names, "email" and "role".</summary>
public class AccessTokenProvider
{
    private readonly ISecurityContextProvider _securityContextProvider;

    public AccessTokenProvider(ISecurityContextProvider securityContextProvider)
    {
        _securityContextProvider = securityContextProvider;
    }

    public Task<string> CreateForUserAsync(TokenInfo tokenInfo)
    {
        var payload = new Dictionary<string, object>
        {
            ["TenantId"] = tokenInfo.TenantId,
            ["UserId"] = tokenInfo.UserId,
            ["UserName"] = tokenInfo.UserName,
            ["DisplayName"] = tokenInfo.DisplayName,
            ["email"] = tokenInfo.Email,
            ["Language"] = tokenInfo.Language,
            ["PhoneNumber"] = tokenInfo.PhoneNumber,
            ["SessionId"] = tokenInfo.SessionId,
            ["SiteId"] = tokenInfo.SiteId,
            ["SiteName"] = tokenInfo.SiteName,
            ["RequestOrigin"] = tokenInfo.Origin,
            ["OrganizationId"] = tokenInfo.OrganizationId,
            ["role"] = (tokenInfo.Roles ?? Array.Empty<string>()).ToArray(),
            ["exp"] = DateTimeOffset.UtcNow.Add(tokenInfo.LifeSpan).ToUnixTimeSeconds()
        };
        var nonEmpty = payload.Where(x => x.Value != null).ToDictionary(x => x.Key, x => x.Value);
        return Task.FromResult(Encode(new { alg = "none", typ = "JWT" }) + "." + Encode(nonEmpty) + ".");
    }

    public Task<string> CreateForTenantAdminAsync(string tenantId, string organizationId = null)
    {
        var context = _securityContextProvider.GetSecurityContext();
        return CreateForUserAsync(TokenInfo.CreateForUser(tenantId, context.UserId, new[] { "tenantadmin", "admin" }, organizationId ?? context.OrganizationId));
    }

    /// <summary>The token the caller already holds serves as it is; without one, a token for the current context.</summary>
    public Task<string> CreateFromAccessTokenAsync(string accessToken)
    {
        if (!string.IsNullOrWhiteSpace(accessToken)) return Task.FromResult(accessToken);
        var context = _securityContextProvider.GetSecurityContext();
        return CreateForUserAsync(new TokenInfo
        {
            TenantId = context.TenantId, UserId = context.UserId, UserName = context.UserName, DisplayName = context.DisplayName,
            Email = context.Email, Language = context.Language, OrganizationId = context.OrganizationId, Roles = context.Roles,
            SiteId = context.SiteId, SiteName = context.SiteName
        });
    }

    private static string Encode(object value)
        => Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}

public class ImpersonationContextProvider
{
}

public class LocalContextAccesor
{
}
