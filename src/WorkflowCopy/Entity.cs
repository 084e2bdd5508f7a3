/*
 * Pairs an entity name with its data kept as a JSON string.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.WorkflowCopy
{
  public class Entity
  {
    public string EntityName { get; set; }
    public string JsonString { get; set; }
  }
}
