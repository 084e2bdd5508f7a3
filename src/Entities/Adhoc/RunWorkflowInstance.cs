/*
 * Groups the data for running a workflow instance. RunWorkflowInstance carries a request string,
 * the instance id, named entities and untyped connections, and each Entity keeps its data as a raw
 * JSON string. The RequestPayload property is a plain string, not the RequestPayload class
 * declared below.
 */
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities.Adhoc;

public class RunWorkflowInstance
{
    public string RequestPayload { get; set; }
    public string WorkflowInstanceId { get; set; }
    public List<Entity> Entities { get; set; }
    /// <summary>
    /// Connections is a list of dynamic, so members are resolved at run time and no shape is
    /// checked at compile time.
    /// </summary>
    public List<dynamic> Connections { get; set; }
}

public class RequestPayload
{
    public string Type { get; set; }
}

public class Entity
{
    public string EntityName { get; set; }
    public string JsonString { get; set; }
}

public class JsonString
{
    public string Title { get; set; }
    public string Type { get; set; }
    public string WorkflowInstance { get; set; }
    public string Status { get; set; }
    public List<FileToBeSigned> FilesToBeSigned { get; set; }
    public string OwnerId { get; set; }
    public string OwnerName { get; set; }
}
