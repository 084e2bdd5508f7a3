/*
 * Paged, sortable user query for e-signature, filtered by email and display name; sorting defaults
 * to CreateDate with an integer order value of 1.
 */
using Dalsalix.Blocks.Business.Signature.Services.DTO;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public class GetUsersForEsignatureCommand
{
  public int Page { get; set; }
  public int PageSize { get; set; } = 10;
  public GetUsersForEsignatureFilter? Filter { get; set; }
  public string SortProperty { get; set; } = "CreateDate";
  public int SortOrder { get; set; } = 1;
}

public class GetUsersForEsignatureFilter
{
  public string? Email { get; set; }
  public string? DisplayName { get; set; }
}
