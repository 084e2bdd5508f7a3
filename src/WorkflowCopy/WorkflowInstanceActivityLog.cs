/*
 * Records one step of a workflow instance in a document-friendly form. It stores the activity, its
 * state, its from and to activity ids, the request payload, the entities and connections involved,
 * and a named data context. Unknown stored fields are ignored on read.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.WorkflowCopy
{
  using System.Collections.Generic;

  using Newtonsoft.Json;
  using Newtonsoft.Json.Converters;

  using MongoDB.Bson.Serialization.Attributes;

  using DalsalixBlocks.Genesis.Framework.PDS.Entity;

  [BsonIgnoreExtraElements]
  public class WorkflowInstanceActivityLog : EntityBase
  {
    public string WorkflowId { get; set; }
    public string ActivityId { get; set; }
    public StateBase ActivityState { get; set; }
    public string WorkflowInstanceId { get; set; }
    public IEnumerable<Entity> Entities { get; set; }
    public IEnumerable<Connection> Connections { get; set; }
    public string RequestPayload { get; set; }
    public string FromActivityId { get; set; }
    public string ToActivityId { get; set; }
    public List<KeyValuePair<string, EntityDataContext>> DataContext { get; set; }
    /// <summary>
    /// ActivityType is written as its enum name in both BSON and JSON rather than as a number.
    /// </summary>
    [BsonRepresentation(MongoDB.Bson.BsonType.String)]
    [JsonConverter(typeof(StringEnumConverter))]
    public ActivityType ActivityType { get; set; }
  }
}
