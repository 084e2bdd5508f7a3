/*
 * Request and result shapes for per-organization e-signature statistics: the command carries an
 * organization id, and the response carries either error messages or a statistics object. That
 * object groups per-owner document summaries under organization details, while the projection type
 * pairs one owner with a single statistic entry as a flat row.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public class EsignatureOrgWiseStatisticsCommand
{
  public string? OrganizationId { get; set; }
}

public class EsignatureOrgWiseStatisticsResponse
{
  public List<string>? Errors { get; set; }
  public EsignatureOrgWiseStatistics? EsignatureOrgWiseStatistics { get; set; }
}

public class EsignatureOrgWiseStatistics
{
  /// <summary>
  /// Starts as an empty list, so a new statistics object has zero documents rather than null.
  /// </summary>
  public List<EsignatureOrgWiseStatisticsDocument>? Documents { get; set; } = new();
  public EsignatureOrgWiseStatisticsOrganization? Organization { get; set; }
}

public class EsignatureOrgWiseStatisticsDocument
{
  public string? DocumentOwner { get; set; }
  /// <summary>
  /// Set independently of Statistics; nothing here keeps it equal to the number of entries in that
  /// list.
  /// </summary>
  public int TotalContracts { get; set; }
  public IEnumerable<EsignatureOrgWiseStatisticsDocumentInfo>? Statistics { get; set; } = new List<EsignatureOrgWiseStatisticsDocumentInfo>();
}

public class EsignatureOrgWiseStatisticsDocumentInfo
{
  public DateTime CreateDate { get; set; }
  public int TotalFiles { get; set; }
  public int TotalSignatories { get; set; }
  public string? Status { get; set; }
  public string? SignatureClass { get; set; }
}

public class EsignatureOrgWiseStatisticsProjection
{
  public string? DocumentOwner { get; set; }
  public EsignatureOrgWiseStatisticsDocumentInfo? Statistic { get; set; }
}

public class EsignatureOrgWiseStatisticsOrganization
{
  public string? OrganizationId { get; set; }
  public string? Email { get; set; }
}
