// Stand-in for the maker's entity library (Dalsalix.Arc.Entities.ArcLead): written from the callers in src/.
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Torvera;

namespace Dalsalix.Arc.Entities.ArcLead;

public class TorveraUnsubscribedDeletedLead : TorveraLead
{
}

public class ArcLeadVm
{
}

public class Comment
{
}

public class FileInfo
{
}

public class NewAssignedToInfo
{
}

public static class EventSources
{
    public const string ArcBusiness = "ArcBusiness";
    public const string ArcEsig = "ArcEsig";
    public const string ArcUser = "ArcUser";
}

public static class SocialMediaConstants
{
    public const string Facebook = "Facebook";
    public const string LinkedIn = "LinkedIn";
    public const string Youtube = "Youtube";
    public const string Instagram = "Instagram";
    public const string Twitter = "Twitter";
}
