/*
 * Places one signature on a page of a file: X, Y, Width and Height in doubles mark the box on
 * PageNumber, and two File references hold the signature image and its adjusted version.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.DataContext.Entities;

public class SignatureCoordinate : ESignatureEntityBase
{
    /// <summary>
    /// Doubles here, while Position in StampConfig uses floats for the same kind of box.
    /// </summary>
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public int PageNumber { get; set; }
    public string FileId { get; set; }
    public int Order { get; set; }
    public File SignatureImageFile { get; set; }
    public File AdjustedSignatureImageFile { get; set; }
    public string ExternalFileId { get; set; }

    public override string ItemId { get; set; }
    public override string CreatedBy { get; set; }
    public override DateTime CreateDate { get; set; }
}
