/*
 * Maps one source file to its stamped output, with flags for whether signatures apply to it and
 * whether stamping is done, and the stamp settings to use.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace Dalsalix.Blocks.Business.Signature.Services.DataContext.Entities;

[BsonIgnoreExtraElements(Inherited = true)]
public class SignedOutputFileMap
{
    public bool Completed { get; set; }
    public bool HasSignatures { get; set; }
    public string SourceFileId { get; set; }
    public string SourceFileName { get; set; }
    public string StampedFileId { get; set; }
    /// <summary>
    /// Always the same as SourceFileName, so the stamped output keeps the source file's name.
    /// </summary>
    public string StampedFileName => SourceFileName;
    public StampConfig[] StampConfigs { get; set; }

    public void SetCompleted()
    {
        // Only ever sets the flag to true; nothing here clears it again.
        Completed = true;
    }
}
