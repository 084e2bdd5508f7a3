/*
 * Holds an old file id and a new file id as a pair.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Entities;

public class CloneResponse
{
    public string OldFileId { get; set; }
    public string NewFileId { get; set; }
}
