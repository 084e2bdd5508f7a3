/*
 * Wraps a workflow state name, stored in uppercase, with shared Failed and Success instances.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace Dalsalix.Blocks.Business.Signature.Services.WorkflowCopy
{

    public class StateBase
  {
    public StateBase()
    {

    }

    /// <summary>
    /// BsonConstructor lets the driver fill the get-only Value through this constructor, and
    /// ToUpper turns "failed" into "FAILED". The parameterless constructor leaves Value null.
    /// </summary>
    [BsonConstructor(nameof(Value))]
    public StateBase(string stateName)
    {
      Value = stateName.ToUpper();
    }

    [BsonElement]
    public string Value { get; }

    public static readonly StateBase Failed = new StateBase("FAILED");
    public static readonly StateBase Success = new StateBase("SUCCESS");
  }
}
