/*
 * Stores the current state of a workflow instance: its workflow, current activity and state, data
 * context, and who may run it. Unknown stored fields are ignored on read, and ActivityType is kept
 * as its enum name.
 */
using MongoDB.Bson.Serialization.Attributes;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using DalsalixBlocks.Genesis.Framework.PDS.Entity;

using System.Collections.Generic;

namespace Dalsalix.Blocks.Business.Signature.Services.WorkflowCopy
{
  [BsonIgnoreExtraElements]
  public class WorkflowInstence : EntityBase
  {

    public string WorkflowId { get; set; }
    public StateBase CurrentState { get; set; }

    public string CurrentActivityId { get; set; }
    public List<KeyValuePair<string, EntityDataContext>> DataContext { get; set; }
    public string[] RolesAllowedToExecute { get; set; }

    /// <summary>
    /// A document with no stored value for this field reads as an empty array instead of null.
    /// </summary>
    [BsonDefaultValue(new string[] { })]
    public string[] UserIdsRequireToExecute { get; set; }

    [BsonRepresentation(MongoDB.Bson.BsonType.String)]
    [JsonConverter(typeof(StringEnumConverter))]
    public ActivityType ActivityType { get; set; }
  }
}
