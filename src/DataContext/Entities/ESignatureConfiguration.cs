/*
 * Describes a signature setup for an organization and signature class: file format, service name,
 * and free-form custom settings and credentials held as string dictionaries. It is stored as a
 * MongoDB document with ItemId as _id and SignatureClass stored by enum name. The constants give
 * fixed key-name strings alongside the entity.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Dalsalix.Blocks.Business.Signature.Services.DataContext.Entities;

/// <summary>
/// This class does not derive from ESignatureEntityBase, so it declares its own BsonId, and stored
/// fields with no matching property are skipped on load.
/// </summary>
[BsonIgnoreExtraElements]
public class ESignatureConfiguration
{
    public const string ClickOnceSignInUriTemplateCustomConfigurationKeyName = "ClickOnceSignInUriTemplate";
    public const string UrlShortnerServiceUriWithVersionCustomConfigurationKeyName = "UrlShortnerServiceUriWithVersion";
    public const string AppendedPageBodyTemplateFileIdKeyName = "AppendedPageBodyTemplateFileId";
    public const string AppendedPageHeaderTemplateFileIdKeyName = "AppendedPageHeaderTemplateFileId";
    public const string SignatureLogTemplateFileIdKeyName = "SignatureLogTemplateFileId";
    public const string SigningOnBehalfRequiresTwoFactorAuthenticationKeyName = "SigningOnBehalfRequiresTwoFactorAuthentication";
    public const string AdvanceSignatureRequiresTwoFactorAuthenticationKeyName = "AdvanceSignatureRequiresTwoFactorAuthentication";
    public const string PdfGenerationProfileIdKeyName = "PdfGenerationProfileId";
    public const string RemovePackageFromProviderOnDocumentCompletionKey = "RemovePackageFromProviderOnDocumentCompletion";

    [BsonId]
    public string ItemId { get; set; }

    [BsonRepresentation(BsonType.String)]
    public SignatureClass SignatureClass { get; set; }

    public string FileFormat { get; set; }
    public string SignatureServiceName { get; set; }
    public string OrganizationId { get; set; }

    /// <summary>
    /// Under the driver's default dictionary representation, each dictionary is stored as an
    /// embedded document whose field names are the dictionary keys.
    /// </summary>
    public Dictionary<string, string> CustomConfigurations { get; set; }
    public Dictionary<string, string> AuthenticationCredentials { get; set; }
}
