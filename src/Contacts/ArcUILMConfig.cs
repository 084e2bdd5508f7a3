/*
 * Configuration record keyed by ItemId as the MongoDB id, holding a site's token URL, branding,
 * client credentials, organization and an optional webhook, plus creation and update audit fields.
 */
using MongoDB.Bson.Serialization.Attributes;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc;

namespace Dalsalix.Blocks.Business.Signature.Services.Contacts;

public class ArcUILMConfig {
  [BsonId]
  public string? ItemId { get; set; }

  public string? TokenUrl { get; set; }
  public string? SiteName { get; set; }
  public string? Name { get; set; }
  public string? LogoId { get; set; }
  public string? LogoUrl { get; set; }
  public string? ClientId { get; set; }
  public string? ClientSecret { get; set; }
  public string? OrganizationId { get; set; }
  public WebhookConfig? Webhook { get; set; }
  
  public DateTime CreateDate { get; set; }
  /// <summary>
  /// With no element-name attribute, this is stored under the lowercase name lastUpdatedDate
  /// exactly as written.
  /// </summary>
  public DateTime lastUpdatedDate { get; set; }
  public string? CreatedBy { get; set; }

}

/// <summary>
/// Webhook target settings: URL, HTTP verb, payload text and whether the client id has to be
/// included.
/// </summary>
public class WebhookConfig {
  public string? URL { get; set; }
  public Verb Verb { get; set; }
  public string? Payload { get; set; }
  public bool IsClientIdRequired { get; set; }

}
