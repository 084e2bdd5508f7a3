/*
 * Links a person to a document as a signatory, with an owner flag, a signature and a signing
 * position.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.DataContext.Entities;

public class Signatory : ESignatureEntityBase
{
    public Person Person {  get; set; }
    public bool IsOwner { get; set; }
    public Signature Signature { get; set; }
    public override string ItemId { get; set; }
    public override string CreatedBy { get; set; }
    public override DateTime CreateDate { get; set; }
    /// <summary>
    /// When the document's SequentialSignatureEnabled is set, lower values sign first.
    /// </summary>
    public long SigningOrder { get; set; }
}
