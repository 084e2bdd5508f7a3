/*
 * Models a signing document stored in MongoDB: its files, owner, ordered signatories and status
 * flags, plus helpers that work out signing state from each signatory's Signature. A signatory
 * counts as signed when its Signature is not empty under Signature.IsEmpty. IsSigned, CanSign,
 * GetNextOrderSignatory and the latest-signature helpers all build on that test. Enum fields are
 * stored by name, and stored fields with no matching property are skipped on load for this class
 * and its subclasses.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Dalsalix.Blocks.Business.Signature.Services.DataContext.Entities;

[BsonIgnoreExtraElements(Inherited = true)]
public class DocumentS : ESignatureEntityBase
{
    /// <summary>
    /// Read once per process and platform-dependent; GetOutputFileName uses it to strip characters
    /// from the title.
    /// </summary>
    private static readonly char[] InvalidFileNameChars = Path.GetInvalidFileNameChars();

    public bool IsLocked { get; set; }
    public bool Archived { get; set; }
    public bool Cancelled { get; set; }
    public string OrganizationId { get; set; }
    public string Title { get; set; }

    [BsonRepresentation(BsonType.String)]
    public SignatureClass SignatureClass { get; set; }

    [BsonRepresentation(BsonType.String)]
    public DocumentStatus DocumentStatus { get; set; }

    public File[] DocumentFiles { get; set; }
    public Person DocumentOwner { get; set; }
    public Signatory[] Signatories { get; set; }
    public string InvitationTemplateName { get; set; }
    public bool SequentialSignatureEnabled { get; set; }
    public bool IsOwnerSignatoryAdded { get; set; }
    public DateTime? RollOutDate { get; set; }
    public DateTime? CompleteDate { get; set; }
    public override string ItemId { get; set; }
    public override string CreatedBy { get; set; }
    public override DateTime CreateDate { get; set; }
    public string ZippedDocumentsFileId { get; set; }
    public string? PackageId { get; set; }

    public bool IsSigned(string personId)
    {
        // Matches on the person's ItemId, so false comes back both when the person is not a
        // signatory and when their signature is still empty.
        var personSignatory = Signatories.FirstOrDefault(s => s.Person.ItemId == personId);
        return personSignatory is not null && !personSignatory.Signature.IsEmpty();
    }

    /// <summary>
    /// Takes the first file in array order, not the one with the lowest Order, and throws if
    /// DocumentFiles is empty.
    /// </summary>
    public string DocumentExtension => DocumentFiles.First().FileType;

    public bool SignedDocumentReady { get; set; }

    public IEnumerable<SignedOutputFileMap> GetLatestSignedFileMaps()
    {
        // Deferred query, re-evaluated by each of Any, Max and First below.
        var existingSignatures = Signatories.Where(signatory => !signatory.Signature.IsEmpty()).Select(signatory => signatory.Signature);

        if (!existingSignatures.Any())
            return Enumerable.Empty<SignedOutputFileMap>();

        // Max skips null StampTime values, and if several signatures share the latest time, the
        // first in Signatories order wins; e.g. stamps at 10:00 and 11:00 return the 11:00
        // signature's maps.
        var latestSignatureTime = existingSignatures.Max(signature => signature.StampTime);

        return existingSignatures.First(signature => signature.StampTime.Equals(latestSignatureTime)).SignedOutputFileMaps;
    }

    public Signature GetLatestSignature()
    {
        var existingSignatures = Signatories.Where(signatory => !signatory.Signature.IsEmpty()).Select(signatory => signatory.Signature);

        if (!existingSignatures.Any())
            return null;

        // Same selection as GetLatestSignedFileMaps, but returns the Signature itself, or null
        // when nobody has signed.
        var latestSignatureTime = existingSignatures.Max(signature => signature.StampTime);

        return existingSignatures.First(signature => signature.StampTime.Equals(latestSignatureTime));
    }

    public string GetDocumentPreparetionContextKey()
    {
        // E.g. ItemId "d1" gives "d1_IN_PROGRESS".
        return ItemId + "_IN_PROGRESS";
    }

    public string GetOutputFileName()
    {
        // Each invalid character is dropped rather than replaced; e.g. Title "Q1/Report" becomes
        // "Q1Report.zip".
        var invalidCharRemovedTitle = new string(Title.Where(ch => !InvalidFileNameChars.Contains(ch)).ToArray());
        return $"{invalidCharRemovedTitle}.zip";
    }

    public Signatory GetNextOrderSignatory()
    {
        // Picks the unsigned signatory with the lowest SigningOrder; OrderBy is stable, so on a
        // tie the earlier array entry wins, and the result is null once everyone has signed.
        return Signatories
               .Where(signatory => signatory.Signature.IsEmpty())
               .OrderBy(signatory => signatory.SigningOrder)
               .FirstOrDefault();
    }

    public bool CanSign(string personId)
    {
        // This check runs first, so a non-signatory is refused even when sequential signing is
        // off.
        if (!Signatories.Any(signatory => signatory.Person.ItemId == personId))
            return false;

        if (!SequentialSignatureEnabled)
            return true;

        var nextOrderSignatory = GetNextOrderSignatory();

        // Everyone has signed, so there is no order left to enforce and any signatory passes.
        if (nextOrderSignatory == null)
            return true;

        // E.g. orders 1 (signed), 2 and 3 (unsigned): only the order-2 person may sign.
        return nextOrderSignatory.Person.ItemId == personId;
    }
}
