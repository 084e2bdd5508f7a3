/*
 * Describes one entity reference in a workflow data context: name, item id, tags, language and a
 * _t value.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.WorkflowCopy
{
  public class EntityDataContext
  {
    public string _t { get; set; }
    public string EntityName { get; set; }
    public string ItemId { get; set; }
    public string[] Tags { get; set; }
    public string Language { get; set; }
  }
}
