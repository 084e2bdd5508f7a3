using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Net.Mail;
using MongoDB.Bson;

namespace Dalsalix.Blocks.Business.Signature.Services.Validations;

/// <summary>
/// Rejects null, blank text and empty collections.
/// </summary>
public class NotNullOrEmptyAttribute : ValidationAttribute
{
    public override bool IsValid(object value) => value switch
    {
        null => false,
        string text => !string.IsNullOrWhiteSpace(text),
        IEnumerable items => items.GetEnumerator().MoveNext(),
        _ => true
    };
}

/// <summary>
/// The number must be greater than the given bound.
/// </summary>
public class GreaterThanAttribute : ValidationAttribute
{
    private readonly double _bound;

    public GreaterThanAttribute(double bound)
    {
        _bound = bound;
    }

    public override bool IsValid(object value) => value == null || Convert.ToDouble(value) > _bound;
}

public class GreaterThanOrEqualZeroAttribute : ValidationAttribute
{
    public override bool IsValid(object value) => value == null || Convert.ToDouble(value) >= 0;
}

/// <summary>
/// Null is left to Required; any other value must be a mail address.
/// </summary>
public class EmailAttribute : ValidationAttribute
{
    public override bool IsValid(object value) => value == null || MailAddress.TryCreate(value.ToString(), out _);
}

/// <summary>
/// Null is left to Required; any other value must parse as a MongoDB ObjectId.
/// </summary>
public class ObjectIdAttribute : ValidationAttribute
{
    public override bool IsValid(object value) => value == null || ObjectId.TryParse(value.ToString(), out _);
}
