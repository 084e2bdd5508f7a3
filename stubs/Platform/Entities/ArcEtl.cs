// Stand-in for the maker's entity library (Dalsalix.Arc.Entities.ArcETL): written from the callers in src/.
using MongoDB.Bson.Serialization.Attributes;
using DalsalixBlocks.Genesis.Framework.PDS.Entity;

namespace Dalsalix.Arc.Entities.ArcETL;

public class ArcEtlConfiguration : EntityBase
{
    public ImportConfig ImportConfig { get; set; }
}

[BsonIgnoreExtraElements]
public class ImportConfig
{
    public Dictionary<string, string> PropertiesToColumnMap { get; set; }
}
