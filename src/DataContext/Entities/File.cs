/*
 * Describes one stored file: its name, size, position in a list and an external file id, with the
 * type taken from the name.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.DataContext.Entities;

public class File : ESignatureEntityBase
{
    public override string ItemId { get; set; }
    public override string CreatedBy { get; set; }
    public override DateTime CreateDate { get; set; }
    public int Order { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// The lower-cased extension including the dot, e.g. "Report.PDF" gives ".pdf"; a name with no
    /// extension gives an empty string.
    /// </summary>
    public string FileType => System.IO.Path.GetExtension(Name).ToLower();
    public long FileSize { get; set; }
    public string ExternalFileId { get; set; }
}
