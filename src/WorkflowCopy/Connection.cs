/*
 * Holds a link between a parent entity and a child entity, each named and identified. It also
 * carries tags, embedded info strings, its own item id and a tenant id, and has no behaviour.
 */
using DalsalixBlocks.Genesis.Framework.PDS.Entity;

namespace Dalsalix.Blocks.Business.Signature.Services.WorkflowCopy
{
  public class Connection
  {
    public string ChildEntityID { get; set; }
    public string ChildEntityName { get; set; }
    public string[] EmbededInfo { get; set; }

    public string ItemId { get; set; }
    public string ParentEntityID { get; set; }
    public string ParentEntityName { get; set; }
    public string[] Tags { get; set; }
    public string TenantId { get; set; }
  }
}
