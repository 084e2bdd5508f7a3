/*
 * Returns user DTOs and a total count; Data starts as an empty list.
 */
using Dalsalix.Blocks.Business.Signature.Services.DTO;

namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public class GetUsersForEsignatureResponse
{
  public long TotalCount { get; set; }
  public List<GetUsersForEsignatureDto> Data { get; set; } = new();
}
