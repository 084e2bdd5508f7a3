// Stand-in for the maker's entity library (Dalsalix.Arc.Entities.ArcCalendar): written from the callers in src/.
using DalsalixBlocks.Genesis.Framework.PDS.Entity;

namespace Dalsalix.Arc.Entities.ArcCalendar;

public class ArcCalendarConfig : EntityBase
{
    public string OrganizationId { get; set; }
}
