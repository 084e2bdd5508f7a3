/*
 * Describes a batch of HTTP calls. Each HttpCall has a URI, a verb as text, a Payload body and a
 * SuccessIf holding the expected status code. The Payload carries an item id, a name, a parent
 * directory, tags, an access modifier and MetaData, whose entries are type and value pairs.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Entities.Adhoc;

public class ServiceAggregation
{
    public List<HttpCall> HttpCalls { get; set; }
}

public class HttpCall
{
    public string Uri { get; set; }
    public string Verb { get; set; }
    public Payload Payload { get; set; }
    public SuccessIf SuccessIf { get; set; }
}

public class Payload
{
    public string ItemId { get; set; }
    public MetaData MetaData { get; set; }
    public string Name { get; set; }
    public string ParentDirectoryId { get; set; }
    public List<string> Tags { get; set; }
    public string AccessModifier { get; set; }
}

public class MetaData
{
    public Data Title { get; set; }
    public Data OriginalName { get; set; }
}

public class Data
{
    public string Type { get; set; }
    public string Value { get; set; }
}

public class SuccessIf
{
    public int StatusCode { get; set; }
}
