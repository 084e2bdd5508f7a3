// Stand-in for the maker's entity library (Dalsalix.Arc.Entities.ArcLead.Identifiers): written from the callers in src/.
namespace Dalsalix.Arc.Entities.ArcLead.Identifiers;

public static class JoinedFromPortalIdentifiers
{
    private static readonly string[] _identifiers = Array.Empty<string>();

    public static bool Contains(string joinedFrom) => _identifiers.Contains(joinedFrom);
}
