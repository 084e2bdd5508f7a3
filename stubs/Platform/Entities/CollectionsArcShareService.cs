// Stand-in for the maker's entity library (DalsalixBlocks.Entities.Series.Two.Collections.ArcShareService): written from the callers in src/.
namespace DalsalixBlocks.Entities.Series.Two.Collections.ArcShareService;

public class SharedUser
{
    public string SharedUserId { get; set; }
    public string SharedUserName { get; set; }
}
