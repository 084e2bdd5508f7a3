// Stand-in for the maker's entity library (DalsalixBlocks.Entities.Series.Two.BaseEntity.Extended): written from the callers in src/.
namespace DalsalixBlocks.Entities.Series.Two.BaseEntity.Extended;

public class Education
{
}

public class Employment
{
}

public class Identification
{
}

public class OtherDocument
{
}
