/*
 * Asks for one signatory, identified only by email address.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Commands;

public class GetSpecificSignetoryCommand
{
  public string? Email { get; set; }
}
