// Stand-in for the maker's entity library (DalsalixBlocks.Entities.Series.Two.BaseEntity.Extended): written from the callers in src/.
using MongoDB.Bson.Serialization.Attributes;

namespace DalsalixBlocks.Entities.Series.Two.BaseEntity.Extended;

[BsonIgnoreExtraElements]
public class Education
{
}

[BsonIgnoreExtraElements]
public class Employment
{
}

[BsonIgnoreExtraElements]
public class Identification
{
}

[BsonIgnoreExtraElements]
public class OtherDocument
{
}
