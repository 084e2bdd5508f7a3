// Stand-in for the maker's entity library (DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService): written from the callers in src/.
using DalsalixBlocks.Entities.Series.Two.BaseEntity;
using DalsalixBlocks.Entities.Series.Two.Collections.ArcShareService;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;
using DalsalixBlocks.Genesis.Framework.PDS.Entity;

namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.PlatformDataService;

public class Person : EntityBase
{
    public string DisplayName { get; set; }
    public string Email { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string PhoneNumber { get; set; }
    public string Salutation { get; set; }
    public string Sex { get; set; }
    public BaseImage ProfileImage { get; set; }
    public string OrganizationId { get; set; }
    public List<OrganizationList> OrganizationList { get; set; }
    public string[] Roles { get; set; }
    public string[] EmbededInfo { get; set; }
    public string ProposedUserId { get; set; }
    public string EmergencyContactRelation { get; set; }
    public bool Active { get; set; }
}

public class CountryInfo : EntityBase
{
    public string Name { get; set; }
    public string Code { get; set; }
}

public class PlatformDictionary : EntityBase
{
    public string Name { get; set; }
    public string Value { get; set; }
}

public class Role
{
    public string Name { get; set; }
    public SharedUser SharedUser { get; set; }
}
