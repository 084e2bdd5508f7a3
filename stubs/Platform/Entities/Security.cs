// Stand-in for the maker's entity library (DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security): written from the callers in src/.
using DalsalixBlocks.Genesis.Framework.PDS.Entity;

namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Security;

public class User : EntityBase
{
    public string UserName { get; set; }
    public string Email { get; set; }
    public string DisplayName { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string PhoneNumber { get; set; }
    public string CountryCode { get; set; }
    public string Platform { get; set; }
    public string ProfileImageUrl { get; set; }
    public string[] Roles { get; set; }
    public bool Active { get; set; }
    public bool EmailVarified { get; set; }
    public bool TwoFactorEnabled { get; set; }
    public bool IsSystemBlocked { get; set; }
    public DateTime LastLogInTime { get; set; }
    public int LogInCount { get; set; }
}

public class UserRoleMap : EntityBase
{
    public string UserId { get; set; }
    public string UserName { get; set; }
    public string RoleId { get; set; }
    public string RoleName { get; set; }
}

public class LogInLink : EntityBase
{
    public string UserId { get; set; }
    public string PersonId { get; set; }
}

public class Site : EntityBase
{
    public string AccountActivationUrl { get; set; }
}

public class ClientCredential : EntityBase
{
    public string ClientSecret { get; set; }
    public string OrganizationId { get; set; }
    public string[] Roles { get; set; }
    public bool IsMarkedToDelete { get; set; }
}
