/*
 * Internal read model of a stored document. BsonIgnoreExtraElements lets it load records that hold
 * more fields than are declared here, and DocumentOwner keeps only the owner's email.
 * DocumentFiles and Signatories are lists of object, so their element shape is not fixed here.
 */
using MongoDB.Bson.Serialization.Attributes;
using Dalsalix.Blocks.Business.Signature.Services.Commands;

namespace Dalsalix.Blocks.Business.Signature.Services.Entities;

[BsonIgnoreExtraElements]
internal class Document
{
    [BsonId] public string ItemId { get; set; }
    public string OrganizationId { get; set; }
    public DateTime CreateDate { get; set; }
    public string SignatureClass { get; set; }
    public string DocumentStatus { get; set; }
    public DocumentOwner DocumentOwner { get; set; }
    public List<object> DocumentFiles { get; set; }
    public List<object> Signatories { get; set; }
}

[BsonIgnoreExtraElements]
internal class DocumentOwner
{
    public string Email { get; set; }
}
