// Stand-in for the maker's entity library (DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcEsignature): written from the callers in src/.
namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcEsignature;

public class StampCoordinate
{
    public string CoordinateId { get; set; }
    public string SignatoryId { get; set; }
    public string FileId { get; set; }
    public int PageNumber { get; set; }
    public int Order { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
}

public class TextFieldCoordinate
{
}

public class FileToBeSigned
{
    public string ItemId { get; set; }
    public string Name { get; set; }
    public int Order { get; set; }
    public long FileSize { get; set; }
    public string FileType { get; set; }
}
