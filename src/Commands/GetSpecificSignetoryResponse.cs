/*
 * Returns one signatory's name, email and phone, plus a flag telling whether the record is
 * editable.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public class GetSpecificSignetoryResponse
{
  public bool Editable { get; set; }
  public string? Email { get; set; }
  public string? FirstName { get; set; }
  public string? LastName { get; set; }
  public string? Phone { get; set; }
}
