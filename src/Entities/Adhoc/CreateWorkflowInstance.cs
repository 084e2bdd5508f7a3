/*
 * Holds a workflow id, an instance id and the instance's tag list.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Entities.Adhoc;

public class CreateWorkflowInstance
{
    public string WorkflowId { get; set; }
    public string WorkflowInstanceId { get; set; }
    public List<string> Tags { get; set; }
}
