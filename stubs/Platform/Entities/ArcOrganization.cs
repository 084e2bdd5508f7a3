// Stand-in for the maker's entity library (Dalsalix.Arc.Entities.ArcOrganization): written from the callers in src/.
using DalsalixBlocks.Genesis.Framework.PDS.Entity;

namespace Dalsalix.Arc.Entities.ArcOrganization;

public class ArcShareableOrganizationConfig : EntityBase
{
    public string OrganizationId { get; set; }
    public string ToOrganizationId { get; set; }
    public bool Enable { get; set; }
    public bool ToEnable { get; set; }
}
