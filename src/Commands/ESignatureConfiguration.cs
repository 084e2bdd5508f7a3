/*
 * Describes one stored e-signature configuration document for MongoDB: a top-level record keyed by
 * ItemId that embeds custom settings and authentication credentials as nested objects. All three
 * classes ignore extra stored elements on read, so documents holding fields not declared here
 * still deserialize instead of throwing.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

[BsonIgnoreExtraElements]
public class ESignatureConfiguration {
  /// <summary>
  /// Maps to the document _id; a new instance gets a fresh GUID string, which the stored _id
  /// replaces when a document is read back.
  /// </summary>
  [BsonId]
  public string ItemId { get; set; } = Guid.NewGuid().ToString();
  public string? SignatureClass { get; set; }
  public string? FileFormat { get; set; }
  public string? SignatureServiceName { get; set; }
  public string? OrganizationId { get; set; }
  public string? ExternalSignatureServiceProviderName { get; set; }
  /// <summary>
  /// Both nested objects start non-null, so a freshly built configuration can be read without null
  /// checks on them.
  /// </summary>
  public CustomConfigurations CustomConfigurations { get; set; } = new();
  public AuthenticationCredentials AuthenticationCredentials { get; set; } = new();
}

[BsonIgnoreExtraElements]
public class CustomConfigurations
{
  public string? ClickOnceSignInUriTemplate { get; set; }
  public string? ClickOnceSignInUriTemplateBulk { get; set; }
  public string? ClickOnceSignInUriTemplateUser { get; set; }
  public string? UrlShortnerServiceUriWithVersion { get; set; }
  public string? AppendedPageBodyTemplateFileId { get; set; }
  public string? AppendedPageHeaderTemplateFileId { get; set; }
  public string? SignatureLogTemplateFileId { get; set; }
  public string? SigningOnBehalfRequiresTwoFactorAuthentication { get; set; }
  public string? AdvanceSignatureRequiresTwoFactorAuthentication { get; set; }
  public string? PdfGenerationProfileId { get; set; }
  public string? RemovePackageFromProviderOnDocumentCompletion { get; set; }
  /// <summary>
  /// Held as text, not a number, so a stored value such as "24" must be parsed before it can be
  /// used as hours.
  /// </summary>
  public string? LogInLinkExpirationTimeInHours { get; set; }
  public string? SendEmailOnDocumentCompletion { get; set; }
}

[BsonIgnoreExtraElements]
public class AuthenticationCredentials
{
  public string? grant_type { get; set; }
  public string? client_id { get; set; }
  public string? client_secret { get; set; }
  public string? username { get; set; }
  public string? password { get; set; }
  public string? IdentificationIssuer { get; set; }
  public string? IdentificationIssuerMethod { get; set; }
}
