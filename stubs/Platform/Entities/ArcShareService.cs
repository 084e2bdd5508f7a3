// Stand-in for the maker's entity library (Dalsalix.Arc.Entities.ArcShareService): written from the callers in src/.
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;

namespace Dalsalix.Arc.Entities.ArcShareService;

public class EntityShareCommand
{
    public string EntityName { get; set; }
    public List<string> ItemIds { get; set; }
    public bool UnShareEntity { get; set; }
    public List<OrganizationShareDetails> OrganizationShareDetails { get; set; }
}

public class OrganizationShareDetails
{
    public string OrganizationId { get; set; }
    public List<string> Roles { get; set; }
    public List<string> UserIds { get; set; }
    public bool AllowEditPermission { get; set; }
}

public class OrganizationShareInfo
{
    public string OrganizationId { get; set; }
    public string OrganizationName { get; set; }
    public List<Role> ReadRoles { get; set; } = new List<Role>();
    public List<Role> WriteRoles { get; set; } = new List<Role>();
}

public class UserShareInfo
{
    public string UserId { get; set; }
    public string UserName { get; set; }
    public string OrganizationId { get; set; }
    public string OrganizationName { get; set; }
    public List<Role> Roles { get; set; } = new List<Role>();
}

public static class ShareEntityEventNames
{
    public const string ShareLead = "ShareLead";
    public const string UnShareLead = "UnShareLead";
    public const string ShareBuyingCenter = "ShareBuyingCenter";
    public const string UnShareBuyingCenter = "UnShareBuyingCenter";
}
