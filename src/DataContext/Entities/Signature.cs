/*
 * Holds one signatory's signature: where it is placed, the session and stamp time that mark it as
 * made, the output file maps, and audit-log page details.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.DataContext.Entities;

public class Signature : ESignatureEntityBase
{
    /// <summary>
    /// Has no session and no stamp time, so IsEmpty is true for it.
    /// </summary>
    public static Signature Empty { get; } = new Signature{ SignatureCoordinates = Array.Empty<SignatureCoordinate>(), Session = null, StampTime = null };

    public SignatureCoordinate[] SignatureCoordinates { get; set; }
    public Session Session { get; set; }
    public DateTime? StampTime { get; set; }
    public bool SignedOnBehalf { get; set; }
    public string SignedDocumentFileId { get; set; }
    public override string ItemId { get; set; }
    public override string CreatedBy { get; set; }
    public override DateTime CreateDate { get; set; }
    public string Language { get; set; }
    public string LogPageFileid { get; set; }
    /// <summary>
    /// A fixed name, the same for every signature.
    /// </summary>
    public string LogPageFileName => "SignatureAuditLog.pdf";
    public string Country { get; set; }
    public string CountryCode { get; set; }
    public SignedOutputFileMap[] SignedOutputFileMaps { get; set; }

    /// <summary>
    /// Compares fields, not references: any signature with neither a session nor a stamp time
    /// counts as empty, while one with only a Session set is not empty.
    /// </summary>
    public bool IsEmpty()
    {
        return Session == null && !StampTime.HasValue;
    }
}
