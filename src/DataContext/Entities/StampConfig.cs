/*
 * StampConfig ties an image storage id and a file id to a list of Position boxes, each holding a
 * page number and a float position and size.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.DataContext.Entities;

public class StampConfig
{
    public Position[] Points { get; set; }
    public string ImageStorageId { get; set; }
    public string FileId { get; set; }
}

public class Position
{
    public int PageNumber { get; set; }
    public float X { get; set; }
    public float Y { get; set; }
    public float Width { get; set; }
    public float Height { get; set; }
}
