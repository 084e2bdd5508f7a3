// Stand-in for the maker's framework library (DalsalixBlocks.Genesis.Framework): the caller's security context, written from the callers in src/.
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace DalsalixBlocks.Genesis.Framework.Infrastructure;

public class SecurityContext
{
    public SecurityContext()
    {
    }

    public SecurityContext(string displayName, IEnumerable<string> roles, string tenantId, string oauthBearerToken,
        bool isAuthenticated, bool isUserAuthenticated, string userName, string userId, string requestOrigin,
        string siteName, string siteId, string email, string language, string phoneNumber, string sessionId,
        Uri requestUri, string serviceVersion, bool hasDynamicRoles, string userAutoExpire, bool isUserExpired,
        DateTime userExpireOn, string userPreferredLanguage, string postLogOutHandlerDataKey, string organizationId)
    {
        DisplayName = displayName;
        Roles = roles;
        TenantId = tenantId;
        OauthBearerToken = oauthBearerToken;
        UserName = userName;
        UserId = userId;
        RequestOrigin = requestOrigin;
        SiteName = siteName;
        SiteId = siteId;
        Email = email;
        Language = language;
        PhoneNumber = phoneNumber;
        SessionId = sessionId;
        OrganizationId = organizationId;
    }

    /// <summary>Reads the context from the claims of a token made by AccessTokenProvider (claim type = property name; "email", "role").</summary>
    public SecurityContext(ClaimsIdentity identity)
    {
        string Find(string type) => identity.FindFirst(type)?.Value;
        DisplayName = Find(nameof(DisplayName));
        Roles = identity.FindAll("role").Select(x => x.Value).ToArray();
        TenantId = Find(nameof(TenantId));
        OauthBearerToken = Find(nameof(OauthBearerToken));
        UserName = Find(nameof(UserName));
        UserId = Find(nameof(UserId));
        RequestOrigin = Find(nameof(RequestOrigin));
        SiteName = Find(nameof(SiteName));
        SiteId = Find(nameof(SiteId));
        Email = Find("email");
        Language = Find(nameof(Language));
        PhoneNumber = Find(nameof(PhoneNumber));
        SessionId = Find(nameof(SessionId));
        OrganizationId = Find(nameof(OrganizationId));
    }

    public string DisplayName { get; set; }
    public IEnumerable<string> Roles { get; set; } = Array.Empty<string>();
    public string TenantId { get; set; }
    public string OauthBearerToken { get; set; }
    public string UserName { get; set; }
    public string UserId { get; set; }
    public string RequestOrigin { get; set; }
    public string SiteName { get; set; }
    public string SiteId { get; set; }
    public string Email { get; set; }
    public string Language { get; set; }
    public string PhoneNumber { get; set; }
    public string SessionId { get; set; }
    public string OrganizationId { get; set; }
}

public interface ISecurityContextProvider
{
    SecurityContext GetSecurityContext();
}

/// <summary>
/// The context of the current request (header X-Security-Context, JSON); while a queued message is dispatched
/// in process, the context it was sent with; otherwise the settings section DefaultSecurityContext.
/// </summary>
public class SecurityContextProvider : ISecurityContextProvider
{
    internal const string HeaderName = "X-Security-Context";
    private static readonly AsyncLocal<SecurityContext> _current = new();
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IConfiguration _configuration;

    public SecurityContextProvider(IHttpContextAccessor httpContextAccessor, IConfiguration configuration)
    {
        _httpContextAccessor = httpContextAccessor;
        _configuration = configuration;
    }

    /// <summary>Runs the code that follows in the current async flow under the given context.</summary>
    internal static void Use(SecurityContext context) => _current.Value = context;

    public SecurityContext GetSecurityContext()
    {
        if (_current.Value != null) return _current.Value;
        var header = _httpContextAccessor.HttpContext?.Request.Headers[HeaderName].ToString();
        if (!string.IsNullOrWhiteSpace(header)) return JsonConvert.DeserializeObject<SecurityContext>(header);
        return _configuration.GetSection("DefaultSecurityContext").Get<SecurityContext>() ?? new SecurityContext();
    }
}
