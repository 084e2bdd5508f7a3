using MongoDB.Bson.Serialization.Attributes;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities;

/// <summary>
/// Entity for capturing and storing information about signature-related exceptions.
/// </summary>
[BsonIgnoreExtraElements]
public record SignatureExceptionTrace
{
    /// <summary>
    /// Unique identifier for the exception record.
    /// </summary>
    [BsonId] public string ItemId { get; set; }

    /// <summary>
    /// Stacktrace associated with the exception.
    /// </summary>
    public object Stacktrace { get; set; }

    /// <summary>
    /// Exception message providing details about the signature-related error.
    /// </summary>
    public string ExceptionMessage { get; set; }

    /// <summary>
    /// HTTP status code associated with the signature exception response.
    /// </summary>
    public int StatusCode { get; set; }

    /// <summary>
    /// UTC timestamp indicating when the exception was detected.
    /// </summary>
    public DateTime DetectionTimeUTC { get; set; }

    /// <summary>
    /// BDT timestamp indicating when the exception was detected.
    /// </summary>
    public DateTime DetectionTimeBDT { get; set; }

    /// <summary>
    /// Flag indicating whether the exception has been acknowledged.
    /// </summary>
    public bool Acknowledged { get; set; }
}
