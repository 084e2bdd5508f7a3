/*
 * Links a person and a document to a signatory id, using three string keys.
 */
namespace Dalsalix.Blocks.Business.Signature.Services.Entities.Adhoc;

public class AddSignatory
{
    public string PersonId { get; set; }
    public string DocumentId { get; set; }
    public string SignatoryId { get; set; }
}
