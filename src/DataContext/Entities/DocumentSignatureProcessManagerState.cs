/*
 * Holds the state of one signatory's signing run on a document: the signature, whether it was made
 * on behalf of someone, the user, the output zip name and the per-file signed output maps.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.DataContext.Entities;

public class DocumentSignatureProcessManagerState : ESignatureEntityBase
{
    public string OrganizationId { get; set; }
    public string DocumentId { get; set; }
    public string SignatoryId { get; set; }
    public Signature Signature { get; set; }
    public override string ItemId { get; set; }
    public override string CreatedBy { get; set; }
    public override DateTime CreateDate { get; set; }
    public bool OnBehalf { get; set; }
    public string UserId { get; set; }
    public string OutputZipFileName { get; set; }
    public SignedOutputFileMap[] SignedOutputFileMaps { get; set; }

    /// <summary>
    /// True when every map with HasSignatures is Completed; maps without signatures are ignored, so
    /// an empty array, or one where no map has signatures, gives true.
    /// </summary>
    public bool Completed => SignedOutputFileMaps
        .Where(map => map.HasSignatures)
        .All(map => map.Completed);
}
