// Stand-in for the maker's entity library (DalsalixBlocks.Genesis.Framework.Infrastructure): written from the callers in src/.
using MongoDB.Bson.Serialization.Attributes;

namespace DalsalixBlocks.Genesis.Framework.Infrastructure;

[BsonIgnoreExtraElements]
public class EmailDetail
{
    public string Email { get; set; }
}

[BsonIgnoreExtraElements]
public class PhoneDetail
{
    public string Phone { get; set; }
}
