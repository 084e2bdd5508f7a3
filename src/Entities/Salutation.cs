/*
 * Holds a salutation text and a gender, both as strings.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Entities;

public class Salutation
{
    public string Value { get; set; }
    public string Gender { get; set; }
}
