// Stand-in for the maker's entity library (Dalsalix.Arc.Entities.DalsalixSignature): written from the callers in src/.
using DalsalixBlocks.Genesis.Framework.PDS.Entity;

namespace Dalsalix.Arc.Entities.DalsalixSignature;

public class ESignCustomOrgSettings : EntityBase
{
    public string OrganizationId { get; set; }
    public List<string> BlackListedDomains { get; set; }
}
