// Stand-in for the maker's entity library (DalsalixBlocks.Entities.Series.Two.BaseEntity): written from the callers in src/.
using MongoDB.Bson.Serialization.Attributes;

namespace DalsalixBlocks.Entities.Series.Two.BaseEntity;

[BsonIgnoreExtraElements]
public class BaseAddress
{
    public string ItemId { get; set; }
    public string Type { get; set; }
    public string AddressLine { get; set; }
    public string Street { get; set; }
    public string City { get; set; }
    public string State { get; set; }
    public string PostalCode { get; set; }
    public BaseCountry Country { get; set; }
}

[BsonIgnoreExtraElements]
public class BaseCountry
{
    public string Name { get; set; }
    public string ShortCode { get; set; }
}

[BsonIgnoreExtraElements]
public class BaseNationality
{
    public string Name { get; set; }
    public BaseCountry Country { get; set; }
}

[BsonIgnoreExtraElements]
public class BaseUrl
{
    public string Name { get; set; }
    public string Link { get; set; }
}

[BsonIgnoreExtraElements]
public class BaseImage
{
}

[BsonIgnoreExtraElements]
public class BaseFamilyMember
{
}
