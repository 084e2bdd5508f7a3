// Stand-in for the maker's entity library (DalsalixBlocks.Entities.Series.Two.BaseEntity): written from the callers in src/.
namespace DalsalixBlocks.Entities.Series.Two.BaseEntity;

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

public class BaseCountry
{
    public string Name { get; set; }
    public string ShortCode { get; set; }
}

public class BaseNationality
{
    public string Name { get; set; }
    public BaseCountry Country { get; set; }
}

public class BaseUrl
{
    public string Name { get; set; }
    public string Link { get; set; }
}

public class BaseImage
{
}

public class EmailDetail
{
    public string Email { get; set; }
}

public class PhoneDetail
{
    public string Phone { get; set; }
}

public class BaseFamilyMember
{
}
