/*
 * Minimal shape with an item id, a tag list and a status string.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Entities;

public class WorkflowInstanceActivityLogsEntityJsonString
{
    public string ItemId { get; set; }
    public List<string> Tags { get; set; }
    public string Status { get; set; }
}
