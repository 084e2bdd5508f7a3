namespace Dalsalix.Blocks.Business.Signature.Services.Commands.TenDays;

public class UserOrgAvailablityCommand
{
    public string UserName { get; set; }
    public string OrganizationId { get; set; }
}

/// <summary>
/// IsUserAvailable is true when no user has the name; UserId and DisplayName are set only for a
/// found user.
/// </summary>
public class UserOrgAvailablityResponse
{
    public bool IsAvailable { get; set; }
    public string Info { get; set; }
    public bool IsUserAvailable { get; set; }
    public string UserId { get; set; }
    public string DisplayName { get; set; }
}
